/*
 * Wraps a DPBColorManagementParameters object given to the constructor and exposes its fields as
 * bindable properties. Stored integer fields are converted to and from display units (thousandths,
 * ten-thousandths or hundredths), and PropertyChanged is raised so a bound view refreshes. Setters
 * that go through SetProperty notify only on a real change, and where another property is computed
 * from the same field they also re-notify that dependent property. Display names for calculation
 * systems and curve types come from two lookup dictionaries. ProfileSelected is selection state
 * held here rather than in the parameters.
 */
using ZensaTra.DPB;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Text;

namespace ColorManagementTool.model
{
    public class CMParameterViewModel : INotifyPropertyChanged
    {

        /// <summary>
        /// Set only in the constructor; every parameter property reads and writes its fields
        /// directly, so ColorManagementParameter and DataBytes reflect edits at once.
        /// </summary>
        private DPBColorManagementParameters _cmp;

        public DPBColorManagementParameters ColorManagementParameter => _cmp;

        private bool _profileSelected;

        public string ProfileName
        {
            get { return _cmp.ProfileName; }
            set {
                string value2 = value;
                // Names longer than 16 characters are cut, so a 19-character name keeps only its
                // first 16; a null value throws at this Length check.
                if (value2.Length > 16)
                {
                    value2 = value2.Substring(0, 16);
                }

                _cmp.ProfileName = value2;
                NotifyPropertyChanged("ProfileName"); 
            }
        }

        public DPBColorManagementParameters.CalculationSystems CalculationSystem
        {
            get { return _cmp.CalculationSystem; }
            set { 
                // SetProperty notifies CalculationSystem itself and returns true only on a change,
                // so the three computed properties are re-notified only then; a new property
                // derived from CalculationSystem must be added here or the view will show a stale
                // value.
                if (SetProperty(ref _cmp.CalculationSystem, value))
                {
                    NotifyPropertyChanged("UsesEdgePoints");
                    NotifyPropertyChanged("UsesControlTarget");
                    NotifyPropertyChanged("CalculationSystemDisplay");
                } 
            }
        }

        public Dictionary<DPBColorManagementParameters.CalculationSystems, string> DisplayCalculationSystems { get; } = new()
        {
            {DPBColorManagementParameters.CalculationSystems.SingleWhite, "White Point (RGB)" },
            {DPBColorManagementParameters.CalculationSystems.FourPoint, "Four Point (RGB)" },
            {DPBColorManagementParameters.CalculationSystems.Matrix7x3, "Vivid (RGB)" },
            {DPBColorManagementParameters.CalculationSystems.Matrix7x4Vivid, "AutoWhite-Vivid (RGBW)" },
            {DPBColorManagementParameters.CalculationSystems.Matrix7x4Pastel, "AutoWhite-Pastel (RGBW)" },
            {DPBColorManagementParameters.CalculationSystems.Matrix7x4Metric, "AutoWhite-Metric (RGBW)" }
        };

        public bool UsesEdgePoints 
        {
            get { return CalculationSystem == DPBColorManagementParameters.CalculationSystems.FourPoint; }
        }

        public bool UsesControlTarget
        {
            get { return CalculationSystem == DPBColorManagementParameters.CalculationSystems.SingleWhite; }
        }

        /// <summary>
        /// Indexes the dictionary, so a CalculationSystems value without an entry throws
        /// KeyNotFoundException when the view reads it.
        /// </summary>
        public string CalculationSystemDisplay => DisplayCalculationSystems[CalculationSystem];

        public DPBColorManagementParameters.IntensityCurveTypes IntensityCurveType
        {
            get { return _cmp.IntensityCurveType; }
            set { 
                if (SetProperty(ref _cmp.IntensityCurveType, value))
                {
                    NotifyPropertyChanged("IntensityCurveTypeString");
                    NotifyPropertyChanged("IntensityCurveUsesCurveValue");
                } 
            }
        }

        /// <summary>
        /// Both lookups throw for a curve type missing from DisplayIntensityCurves; the
        /// IntensityCurveType setter re-notifies them when the type changes.
        /// </summary>
        public string IntensityCurveTypeString => DisplayIntensityCurves[IntensityCurveType].Name;

        public bool IntensityCurveUsesCurveValue => DisplayIntensityCurves[IntensityCurveType].UsesCurveValue;


        /// <summary>
        /// Display data for one curve type. UsesCurveValue marks the curves whose shape depends on
        /// IntensityCurveValue, and only Gamma sets it. Properties, so the curve box can bind Name.
        /// </summary>
        public struct CurveProperties
        {
            public string Name { get; set; }
            public bool UsesCurveValue { get; set; }
        }

        public Dictionary<DPBColorManagementParameters.IntensityCurveTypes, CurveProperties> DisplayIntensityCurves { get; } = new()
        {
            {DPBColorManagementParameters.IntensityCurveTypes.VellaRiaC, new CurveProperties{ Name = "VellaRia C", UsesCurveValue=false} },
            {DPBColorManagementParameters.IntensityCurveTypes.VellaRiaB, new CurveProperties{ Name = "VellaRia B", UsesCurveValue = false} },
            {DPBColorManagementParameters.IntensityCurveTypes.SRGB, new CurveProperties{ Name ="sRGB", UsesCurveValue = false} },
            {DPBColorManagementParameters.IntensityCurveTypes.Gamma, new CurveProperties{ Name = "Gamma", UsesCurveValue=true}},
            {DPBColorManagementParameters.IntensityCurveTypes.Linear, new CurveProperties{ Name= "(Power-)Linear", UsesCurveValue = false} },
            { DPBColorManagementParameters.IntensityCurveTypes.Dali, new CurveProperties{Name = "DALI", UsesCurveValue = false} }
        };

        /// <summary>
        /// Stored as thousandths in a UInt16: setting 2.2 stores 2200 and reading returns 2.2, so
        /// resolution is 0.001 and the stored range is 0 to 65535 thousandths.
        /// </summary>
        public double IntensityCurveValue
        {
            get { return _cmp.IntensityCurveValue / 1000.0; }
            set { SetProperty(ref _cmp.IntensityCurveValue, (UInt16)(Math.Round(value * 1000.0))); }
        }

        /// <summary>
        /// Chromaticity is stored in ten-thousandths: 0.3127 becomes 3127, so anything past the
        /// fourth decimal is rounded away and the getter returns the rounded value after a set.
        /// </summary>
        public double TargetWhiteCx
        {
            get { return _cmp.TargetWhiteCx / 10000.0; }
            set { SetProperty(ref _cmp.TargetWhiteCx, (UInt16)(Math.Round(value * 10000.0))); }
        }

        public double TargetWhiteCy
        {
            get { return _cmp.TargetWhiteCy / 10000.0; }
            set { SetProperty(ref _cmp.TargetWhiteCy, (UInt16)(Math.Round(value * 10000.0))); }
        }

        /// <summary>
        /// Unlike the white point, the primaries assign and notify on every set, even when the
        /// rounded value is unchanged.
        /// </summary>
        public double TargetRedCx
        {
            get { return _cmp.TargetRedCx / 10000.0; }
            set { _cmp.TargetRedCx = (UInt16)(Math.Round(value * 10000.0)); NotifyPropertyChanged("TargetRedCx"); }
        }

        public double TargetRedCy
        {
            get { return _cmp.TargetRedCy / 10000.0; }
            set { _cmp.TargetRedCy = (UInt16)(Math.Round(value * 10000.0)); NotifyPropertyChanged("TargetRedCy"); }
        }

        public double TargetGreenCx
        {
            get { return _cmp.TargetGreenCx / 10000.0; }
            set { _cmp.TargetGreenCx = (UInt16)(Math.Round(value * 10000.0)); NotifyPropertyChanged("TargetGreenCx"); }
        }

        public double TargetGreenCy
        {
            get { return _cmp.TargetGreenCy / 10000.0; }
            set { _cmp.TargetGreenCy = (UInt16)(Math.Round(value * 10000.0)); NotifyPropertyChanged("TargetGreenCy"); }
        }

        public double TargetBlueCx
        {
            get { return _cmp.TargetBlueCx / 10000.0; }
            set { _cmp.TargetBlueCx = (UInt16)(Math.Round(value * 10000.0)); NotifyPropertyChanged("TargetBlueCx"); }
        }

        public double TargetBlueCy
        {
            get { return _cmp.TargetBlueCy / 10000.0; }
            set { _cmp.TargetBlueCy = (UInt16)(Math.Round(value * 10000.0)); NotifyPropertyChanged("TargetBlueCy"); }
        }

        public bool MaximumIntensity
        {
            get { return _cmp.MaximumIntensity; }
            // Compares first so that no event is raised when the flag already has this value.
            set { if (_cmp.MaximumIntensity != value) { _cmp.MaximumIntensity = value; NotifyPropertyChanged("MaximumIntensity"); } }
        }

        public double TargetIntensity
        {
            get { return _cmp.TargetIntensity / 100.0; }
            // Hundredths: 45.67 is stored as 4567 and reads back as 45.67.
            set { SetProperty(ref _cmp.TargetIntensity, (UInt16)(Math.Round(value * 100.0))); }
        }

        public byte ControlTargetR
        {
            get { return _cmp.ControlTargetR; }
            set { _cmp.ControlTargetR = value; NotifyPropertyChanged("ControlTargetR"); }
        }

        public byte ControlTargetG
        {
            get { return _cmp.ControlTargetG; }
            set { _cmp.ControlTargetG = value; NotifyPropertyChanged("ControlTargetG"); }
        }

        public byte ControlTargetB
        {
            get { return _cmp.ControlTargetB; }
            set { _cmp.ControlTargetB = value; NotifyPropertyChanged("ControlTargetB"); }
        }

        /// <summary>
        /// Calls GetBytes on every read; nothing is cached here, so each access reflects the
        /// current _cmp state.
        /// </summary>
        public byte[] DataBytes => _cmp.GetBytes();

        public bool ProfileSelected 
        {
            get { return _profileSelected; }
            set { 
                SetProperty(ref _profileSelected, value);
            }
        }

        public CMParameterViewModel(DPBColorManagementParameters cmp)
        {
            _cmp = cmp;
        }

        public event PropertyChangedEventHandler? PropertyChanged;

        private void NotifyPropertyChanged(string? propName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propName));
        }

        /// <summary>
        /// Writes and notifies only when the default equality comparer sees a difference.
        /// CallerMemberName fills propertyName with the calling property's name, so setters need
        /// not pass it. The return value lets callers raise dependent notifications only on a real
        /// change.
        /// </summary>
        public virtual bool SetProperty<T>(ref T item, T value, [CallerMemberName] string? propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(item, value))
                return false;
            item = value;
            NotifyPropertyChanged(propertyName);
            return true;
        }
    }
}
