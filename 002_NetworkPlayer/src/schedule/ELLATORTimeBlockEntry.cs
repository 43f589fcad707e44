/*
 * A schedule entry that names a media file and keeps both its cached file length and the length it
 * should play, writing and reading itself as an ELLATOREntry XML element.
 */
using System.ComponentModel;
using ZensaTra.Scheduler;
using System.Xml;

namespace NetworkPlayer.schedule
{
	/// <summary>
	/// Time Block Entry for ELLATOR Schedule (speciality: Fillers)
	/// </summary>
	class ELLATORTimeBlockEntry : ITimeBlockEntry, INotifyPropertyChanged
	{
		#region Construction
		public ELLATORTimeBlockEntry(string fileName, uint fileLength)
		{
			FileName = fileName;
			// Both lengths start equal, so a new entry counts as uncropped until PlayLength is
			// changed.
			_fileLength = fileLength;
			PlayLength = fileLength;
		}

		private ELLATORTimeBlockEntry()
		{ }
		#endregion
		#region Properties

		public string FileName { get; set; }

		private uint _fileLength;
		public uint OriginalPlayLength { get { return _fileLength; } }

		public uint PlayLength { get; set; }

		public bool IsFiller { get; set; }

		#endregion

		public void WriteXml(XmlTextWriter writer)
		{
			writer.WriteStartElement("ELLATOREntry");

			// These four attribute names are the ones LoadFromXml reads back; the element name is
			// the one the reader delegate in PlayerModel.Load checks for.
			writer.WriteAttributeString("IsFiller", XmlConvert.ToString(this.IsFiller));
			writer.WriteAttributeString("FileName", this.FileName);
			writer.WriteAttributeString("CachedFileLength", XmlConvert.ToString(this._fileLength));
			writer.WriteAttributeString("PlayLength", XmlConvert.ToString(this.PlayLength));

			writer.WriteEndElement();
		}

		internal static ELLATORTimeBlockEntry LoadFromXml(XmlTextReader reader)
		{
			// Uses the private constructor so _fileLength is set from CachedFileLength instead of
			// being copied into PlayLength; XmlConvert throws on an attribute value it cannot
			// parse.
			return new ELLATORTimeBlockEntry()
			{
				FileName = reader.GetAttribute("FileName"),
				IsFiller = XmlConvert.ToBoolean(reader.GetAttribute("IsFiller")),
				PlayLength = XmlConvert.ToUInt32(reader.GetAttribute("PlayLength")),
				_fileLength = XmlConvert.ToUInt32(reader.GetAttribute("CachedFileLength"))
			};
		}

		#region INotifyPropertyChanged Members

		public event PropertyChangedEventHandler PropertyChanged;

		private void NotifyPropertyChange(string propName)
		{
			if (PropertyChanged != null)
				PropertyChanged(this, new PropertyChangedEventArgs(propName));
		}

		#endregion
	}
}
