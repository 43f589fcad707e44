/*
 * Type-tag characters for OSC arguments: float, int32, blob and string.
 */
namespace ZensaTra.Network.OSC
{
    public static class OSCConstants
    {
        public const char OSC_TYPE_FLOAT = 'f';
        public const char OSC_TYPE_INT = 'i';
        public const char OSC_TYPE_BLOB = 'b';
        public const char OSC_TYPE_STRING = 's';
    }
}
