/*
 * Serializes live text sources to JSON with fastJSON and rebuilds them from JSON only after
 * checking the type metadata. CreateFromJson first parses the text into plain dictionaries and
 * lists. IsLiveSourceJson then requires that the root type implements ILiveSource and that every
 * type named in the optional "$types" table or in any nested "$type" comes from this assembly.
 * Only then is the text deserialized, and any exception during checking or deserializing yields
 * null.
 */
using System;
using System.Collections.Generic;

using fastJSON;

namespace ZensaTra.Ticker.live
{
    public abstract class AbstractLiveSource : ILiveSource
    {
        public abstract string GetText();

        public int FixedWidth
        {
            get { return _fixedWidth; }
            set { _fixedWidth = value; }
        }

        public string GetJsonString()
        {
            return JSON.Instance.ToJSON(this);
        }

        public static ILiveSource CreateFromJson(string json)
        {
            string sJson = json;
            // Text starting with "{}" is read from its third character on. A null argument throws
            // here, before the try block.
            if (sJson.StartsWith("{}"))
            {
                sJson = json.Substring(2); // for backwards compatibility
            }
            ILiveSource ret = null;
            try
            {
                if (IsLiveSourceJson(JSON.Instance.Parse(sJson)))
                {
                    object o = JSON.Instance.ToObject(sJson);
                    ret = o as ILiveSource;
                }
            }
            catch
            {
                ret = null;
            }
            return ret;
        }

        private static bool IsLiveSourceJson(object parsed)
        {
            Dictionary<string, object> root = parsed as Dictionary<string, object>;
            if (root == null || !root.ContainsKey("$type"))
            {
                return false;
            }
            string rootType = root["$type"] as string;
            List<string> indices = null;
            object typesObj;
            // In a global "$types" table, keys are type names and values are the short indices
            // that inline "$type" entries use instead of names.
            if (root.TryGetValue("$types", out typesObj))
            {
                Dictionary<string, object> types = typesObj as Dictionary<string, object>;
                if (types == null)
                {
                    return false;
                }
                indices = new List<string>();
                string rootIndex = rootType;
                foreach (KeyValuePair<string, object> kv in types)
                {
                    if (!IsProgramType(kv.Key))
                    {
                        return false;
                    }
                    // Values go through Convert.ToString so that indices compare as text. The
                    // entry whose index equals the root "$type" supplies the root's real type
                    // name: a root of "1" with key "X" mapped to "1" turns rootType into "X".
                    indices.Add(Convert.ToString(kv.Value));
                    if (Convert.ToString(kv.Value) == rootIndex)
                    {
                        rootType = kv.Key;
                    }
                }
            }
            // Type.GetType with false returns null for an unknown name instead of throwing, so an
            // unresolvable root type simply fails the check.
            Type t = rootType == null ? null : Type.GetType(rootType, false);
            if (t == null || !typeof(ILiveSource).IsAssignableFrom(t))
            {
                return false;
            }
            // With a global table every nested "$type" must be one of its indices, else a type name.
            return HasOnlyProgramTypes(root, indices);
        }

        /// <summary>
        /// Walks dictionaries and lists recursively and requires every inline "$type" to name a
        /// type from this assembly, or, with a global table, to be one of its indices.
        /// </summary>
        private static bool HasOnlyProgramTypes(object node, List<string> indices)
        {
            Dictionary<string, object> dict = node as Dictionary<string, object>;
            if (dict != null)
            {
                foreach (KeyValuePair<string, object> kv in dict)
                {
                    // A "$type" value that is not a string becomes null through the as cast and
                    // fails either check.
                    if (kv.Key == "$type" && !(indices != null ? indices.Contains(kv.Value as string) : IsProgramType(kv.Value as string)))
                    {
                        return false;
                    }
                    if (!HasOnlyProgramTypes(kv.Value, indices))
                    {
                        return false;
                    }
                }
                return true;
            }
            List<object> list = node as List<object>;
            if (list != null)
            {
                foreach (object item in list)
                {
                    if (!HasOnlyProgramTypes(item, indices))
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        private static bool IsProgramType(string typeName)
        {
            // Only types from the assembly that defines ILiveSource count; unknown names and types
            // from other assemblies give false.
            Type t = typeName == null ? null : Type.GetType(typeName, false);
            return t != null && t.Assembly == typeof(ILiveSource).Assembly;
        }
        private int _fixedWidth;
    }
}
