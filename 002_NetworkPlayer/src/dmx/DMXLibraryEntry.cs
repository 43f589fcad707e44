using System;

namespace NetworkPlayer.dmx
{
    /**This entry represents one library entry with is a reference to a dmxi file. The data abogut
     * this dmxi file is also stored for simple representation in the gui and selection in the playlist.*/
    public class DMXLibraryEntry
    {

        /**Constructor. Folder and file specify the naming scheme. fileName is absolute for reference
         * within the playlist or in terms of showing up errors.*/
        internal DMXLibraryEntry(int folder, int file, string fileName, uint playtime)
        {
            Folder = folder;
            File = file;
            // FilePath is stored as given; it is meant to be absolute so the playlist and error
            // messages can reference the file.
            FilePath = fileName;
            Playtime = playtime;
        }

        /**Folder number of library naming scheme.*/
        public int Folder
        {
            get;
            private set;
        }
        /**File number of library entry according to the library naming scheme.*/
        public int File
        {
            get;
            private set;
        }
        /**Absolute filepath of the file.*/
        public string FilePath
        {
            get;
            private set;
        }
        /**Total playtime.*/
        public UInt32 Playtime
        {
            get;
            set;
        }

    }
}
