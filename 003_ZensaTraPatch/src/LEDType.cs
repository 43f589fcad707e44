namespace ZensaTra.Patch
{
    /// <summary>
    /// This enumeration defines supported LED types for PixelPatch.
    /// </summary>
    public enum LEDType
    {
        RGB,
        RGBW,
        RGBWW,
        MONOCHROME,
        WHITE,
        RED,
        GREEN,
        BLUE,
        AMBER,

        RGB16,
        RGBW16,
        RGBWW16,
        MONOCHROME16,
        WHITE16,
        RED16,
        GREEN16,
        BLUE16,
        AMBER16,
        BGR
    }

    /// <summary>
    /// This is a static class for handling LEDTypes.
    /// </summary>
    public static class LEDTypes
    {
        /// <summary>
        /// Returns the channel count of a given LED type.
        /// </summary>
        /// <param name="type">The LED type</param>
        /// <returns>Channels of this LED type</returns>
        public static int GetChannelCount(LEDType type)
        {
            // Single colours take 1 channel per LED, and the 16-bit variants double every count
            // (RGB 3 becomes RGB16 6).
            switch (type)
            {
                case LEDType.MONOCHROME:
                case LEDType.WHITE:
                case LEDType.RED:
                case LEDType.GREEN:
                case LEDType.BLUE:
                case LEDType.AMBER:
                    return 1;
                case LEDType.MONOCHROME16:
                case LEDType.WHITE16:
                case LEDType.RED16:
                case LEDType.GREEN16:
                case LEDType.BLUE16:
                case LEDType.AMBER16:
                    return 2;
                case LEDType.RGB:
                case LEDType.BGR:
                    return 3;
                case LEDType.RGBW:
                    return 4;
                case LEDType.RGBWW:
                    return 5;
                case LEDType.RGB16:
                    return 6;
                case LEDType.RGBW16:
                    return 8;
                case LEDType.RGBWW16:
                    return 10;
            }
            // Any value outside the enumeration counts as 0 channels.
            return 0;
        }
    }
}
