namespace ZensaTra.StreamingFile
{
    public static class StreamingFileConstants
    {
        /// <summary>
        /// Used for common file dialogs for opening stream files
        /// </summary>
        public const string ELLATOR_FILE_FILTER = "Ellator Stream File (*.ellator)|*.ellator";
    }
}
