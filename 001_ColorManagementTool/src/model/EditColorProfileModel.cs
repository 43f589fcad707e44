using System.ComponentModel;
using System.IO;
using ColorManagementTool.Properties;
using ZensaTra.DPB;

namespace ColorManagementTool.model
{
    /// <summary>
    /// The profile the dialog edits, and the CCT and Duv that move its white point.
    /// </summary>
    public class EditColorProfileModel : INotifyPropertyChanged
    {
        private CMParameterViewModel _colorProfile;

        public CMParameterViewModel ColorProfile => _colorProfile;

        /// <summary>CCT and Duv over the same profile: setting them moves its white point.</summary>
        public ColorManagementViewModel WhitePoint { get; } = new ColorManagementViewModel();

        public DPBColorManagementParameters ColorManagementParameters
        {
            get { return _colorProfile?.ColorManagementParameter; }
            set
            {
                _colorProfile = new CMParameterViewModel(value);
                WhitePoint.ColorManagementParameter = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ColorProfile"));
            }
        }

        /// <summary>
        /// Loads a profile file; the folder of a user profile (not a library one) is remembered.
        /// </summary>
        public void LoadColorProfileFromFile(string file, bool isLibrary)
        {
            ColorManagementParameters = DPBColorManagementParameters.LoadFromProfile(file);
            if (!isLibrary) RememberUserProfileDirectory(file);
        }

        public void SaveColorProfileToFile(string file)
        {
            ColorManagementParameters.SaveAsProfile(file);
            RememberUserProfileDirectory(file);
        }

        private static void RememberUserProfileDirectory(string file)
        {
            Settings.Default.LastUserProfileDirectory = Path.GetDirectoryName(Path.GetFullPath(file));
            Settings.Default.Save();
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
