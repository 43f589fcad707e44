/*
 * Holds one playlist item: the file path, its name part and a playtime, all fixed when the item is
 * built, plus an IsPlaying flag. Every set of IsPlaying raises PropertyChanged, even when the
 * value does not change. WriteXml writes only the path, as the File attribute of an Entry element,
 * so the playtime and the flag are not saved.
 */
using System.IO;
using System.Xml;
using System.ComponentModel;

namespace NetworkPlayer
{
    public class PlaylistEntry : INotifyPropertyChanged
    {
        private string _filePath;
        public string FilePath { get { return _filePath; } }

        private string _fileName;
        public string FileName { get { return _fileName; } }

        private uint _playtime;
        public uint Playtime { get { return _playtime; } }

        private bool _isPlaying;
        public bool IsPlaying { get { return _isPlaying; } 
            set 
            {
                _isPlaying = value;
                NotifyPropertyChange("IsPlaying");
            }
        }

        public PlaylistEntry(string filePath, uint playtime)
        {
            this._filePath = filePath;
            // GetFileName keeps the text after the last directory separator, so
            // "C:\shows\a.ellator" gives "a.ellator".
            this._fileName = Path.GetFileName(this._filePath);
            this._playtime = playtime;
        }

        public void WriteXml(XmlTextWriter writer)
        {
            writer.WriteStartElement("Entry");
            writer.WriteAttributeString("File", _filePath);
            writer.WriteEndElement();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChange(string propName)
        {
            if(PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
        }
    }
}
