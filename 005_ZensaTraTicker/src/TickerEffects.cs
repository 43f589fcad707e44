/*
 * Discovers effects by reflection. Each class whose direct base is InTickerFX, HoldTickerFX or
 * OutTickerFX and which has a public static field NAME counts as an effect of that kind. The list
 * methods return those names for selection. The create methods map a chosen name back to its class
 * and construct it with the ticker set's text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using ZensaTra.Ticker.Effects;


namespace ZensaTra.Ticker
{
    public static class TickerEffects
    {
        public static String[] GetInEffectsList()
        {
            return GetEffectsList(typeof(InTickerFX));
        }

        public static String[] GetHoldEffectsList()
        {
            return GetEffectsList(typeof(HoldTickerFX));
        }

        public static String[] GetOutEffectsList()
        {
            return GetEffectsList(typeof(OutTickerFX));
        }

        private static String[] GetEffectsList(Type typeOfEffect)
        {
            var listStr = new List<String>();
            // BaseType must equal the kind exactly, so a class deriving from an effect class is
            // not found.
            var types = typeof(TickerEffects).Assembly.GetTypes().Where(x => x.BaseType == typeOfEffect);
            foreach (var type in types)
            {
                var fi = type.GetField("NAME");
                if (fi != null)
                {
                    listStr.Add((String)fi.GetValue(null));
                }
            }

            var strlist = new String[listStr.Count];
            int i = 0;
            // The array was sized before removal, so "Off" keeps slot 0 and the sorted rest fills
            // slots from 1, e.g. {"Run-Out - Left", "Off", "Fade Out - Up"} gives Off, Fade Out -
            // Up, Run-Out - Left.
            if (listStr.Contains(OffOutTickerFX.NAME))
            {
                strlist[0] = OffOutTickerFX.NAME;
                listStr.Remove(OffOutTickerFX.NAME);
                i = 1;
            }
            listStr.Sort();
            foreach (var item in listStr)
            {
                strlist[i++] = item;
            }
            return strlist;
        }

        public static InTickerFX CreateInEffectInstance(String nameOfEffect, TickerSet ts)
        {
            return CreateEffectInstance(nameOfEffect, typeof(InTickerFX), ts) as InTickerFX;
        }

        public static HoldTickerFX CreateHoldEffectInstance(String nameOfEffect, TickerSet ts)
        {
            return CreateEffectInstance(nameOfEffect, typeof(HoldTickerFX), ts) as HoldTickerFX;
        }

        public static OutTickerFX CreateOutEffectInstance(String nameOfEffect, TickerSet ts)
        {
            return CreateEffectInstance(nameOfEffect, typeof(OutTickerFX), ts) as OutTickerFX;
        }

        private static AbstractTickerFX CreateEffectInstance(String nameOfEffect, Type typeOfEffect, TickerSet ts)
        {
            var asm = typeof(TickerEffects).Assembly;
            var types = asm.GetTypes().Where(x => x.BaseType == typeOfEffect);
            Type type = null;
            foreach (var item in types)
            {
                FieldInfo fi = item.GetField("NAME");
                // The first class whose NAME equals the requested name wins; with no match the
                // method returns null.
                if (fi != null && nameOfEffect.Equals(fi.GetValue(null)))
                {
                    type = item;
                    break;
                }
            }

            AbstractTickerFX instance = null;
            if (type != null)
            {
                // GetConstructor finds only a public constructor with a single TickerText
                // parameter, which the shown effect classes provide.
                ConstructorInfo constructor = type.GetConstructor(new Type[] { typeof(TickerText) });
                instance = constructor.Invoke(new Object[] { ts.Text }) as AbstractTickerFX;
            }
            return instance;
        }
    }
}
