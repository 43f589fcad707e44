/*
 * Holds one DPBColorManagementParameters object and exposes its fields as bindable properties in
 * display units, plus a CCT and DUV pair kept only in this class. Setting CCT or DUV converts the
 * pair to a CIE chromaticity through CCTHelper and CieHelper and writes it into the target white
 * point, so those two values drive TargetWhiteCx and TargetWhiteCy. Built-in presets and profile
 * files are copied into the existing _cmp, after which a PropertyChanged with a null name makes
 * bound views re-read every property. Unlike CMParameterViewModel, most setters here notify on
 * every assignment.
 */
using ZensaTra.ColorCalculations;
using ZensaTra.DPB;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Text;
using System.Windows;

namespace ColorManagementTool.model
{
    public class ColorManagementViewModel : INotifyPropertyChanged
    {
        #region Properties

        private DPBColorManagementParameters _cmp;

        /// <summary>
        /// Replacing the whole object raises PropertyChanged with a null name, which
        /// INotifyPropertyChanged consumers treat as every property having changed.
        /// </summary>
        public DPBColorManagementParameters ColorManagementParameter { get { return _cmp; } 
            set 
            { 
                _cmp = value; 
                NotifyPropertyChanged(null);
            } 
        }

        public string ProfileName
        {
            get { return _cmp.ProfileName; }
            set
            {
                string value2 = value;
                // Cut to 16 characters as in CMParameterViewModel; a null value throws here.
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
            // Also notifies the two flags computed from this value; notification happens even when
            // the value is unchanged.
            set { _cmp.CalculationSystem = value; NotifyPropertyChanged("CalculationSystem"); NotifyPropertyChanged("UsesEdgePoints"); NotifyPropertyChanged("UsesControlTarget"); }
        }

        public bool UsesEdgePoints
        {
            get { return CalculationSystem == DPBColorManagementParameters.CalculationSystems.FourPoint; }
        }

        public bool UsesControlTarget
        {
            get { return CalculationSystem == DPBColorManagementParameters.CalculationSystems.SingleWhite; }
        }

        public Dictionary<DPBColorManagementParameters.CalculationSystems, string> DisplayCalculationSystems { get; } = new()
        {
            {DPBColorManagementParameters.CalculationSystems.SingleWhite, "White Point (RGB)" },
            {DPBColorManagementParameters.CalculationSystems.FourPoint, "Four Point (RGB)" },
            {DPBColorManagementParameters.CalculationSystems.Matrix7x3, "Vivid (RGB)" },
            {DPBColorManagementParameters.CalculationSystems.Matrix7x4Vivid, "AutoWhite-Vivid (RGBw)" },
            {DPBColorManagementParameters.CalculationSystems.Matrix7x4Pastel, "AutoWhite-Pastel (RGBW)" },
            {DPBColorManagementParameters.CalculationSystems.Matrix7x4Metric, "AutoWhite-Metric (RGBW)" }
        };

        public DPBColorManagementParameters.IntensityCurveTypes IntensityCurveType
        {
            get { return _cmp.IntensityCurveType; }
            set { _cmp.IntensityCurveType = value; NotifyPropertyChanged("IntensityCurveType"); }
        }

        /// <summary>
        /// _cct and _duv are not stored in _cmp, so loading a profile or preset changes the white
        /// point without updating them. The starting 6500 does not set the white point until CCT or
        /// DUV is assigned.
        /// </summary>
        private Int32 _cct = 6500;

        public Int32 CCT
        {
            get { return _cct; }
            set { 
                // The change test compares the raw input with the stored coerced value. With _cct
                // at 6500, an input of 6540 passes, coerces back to 6500, and still notifies and
                // recomputes the white point.
                if (_cct != value)
                {
                    _cct = CoerceCCT(value);
                    NotifyPropertyChanged("CCT");
                    UpdateWhitePointFromCCTDUV();
                }
            }
        }

        private const Int32 KELVIN_STEPS = 50;

        /// <summary>
        /// Rounds to 10 K below 3000, to KELVIN_STEPS (50 K) from 3000 to 6499, and to 100 K from
        /// 6500 up: 2847 gives 2850, 4321 gives 4300 and 7260 gives 7300. The band is chosen from
        /// the input, so 2996 rounds in 10 K steps to 3000.
        /// </summary>
        private Int32 CoerceCCT(Int32 inputCCT)
        {
            if (inputCCT<3000)
            {
                return (Int32)Math.Round(inputCCT / 10.0) * 10;
            }

            if (inputCCT<6500)
            {
                return ((Int32)Math.Round(inputCCT / Convert.ToDouble(KELVIN_STEPS)) * KELVIN_STEPS) ;
            } 

            // default
            return (Int32)Math.Round(inputCCT / 100.0) * 100;
        }

        private double _duv;

        public double DUV { 
            get { return _duv; } 
            // Always notifies and recomputes the white point, even for an unchanged value;
            // MilliDUV is notified too because it is computed from _duv.
            set { _duv = value; NotifyPropertyChanged("DUV"); NotifyPropertyChanged("MilliDUV"); UpdateWhitePointFromCCTDUV(); } 
        }

        /// <summary>
        /// Scales DUV for display: 0.003 shows as 3.
        /// </summary>
        public double MilliDUV => _duv*1000;
        
        public double IntensityCurveValue {
            get { return _cmp.IntensityCurveValue/1000.0; }
            set { _cmp.IntensityCurveValue = (UInt16)Math.Round(value * 1000.0);  NotifyPropertyChanged("IntensityCurveValue"); }
        }

        public double TargetWhiteCx
        {
            get { return _cmp.TargetWhiteCx / 10000.0; }
            // Rounded to ten-thousandths on write; UpdateWhitePointFromCCTDUV also writes through
            // these setters, so a computed white point is rounded and notified the same way.
            set { _cmp.TargetWhiteCx = (UInt16)Math.Round(value * 10000.0); NotifyPropertyChanged("TargetWhiteCx"); }
        }

        public double TargetWhiteCy
        {
            get { return _cmp.TargetWhiteCy / 10000.0; }
            set { _cmp.TargetWhiteCy = (UInt16)Math.Round(value * 10000.0); NotifyPropertyChanged("TargetWhiteCy"); }
        }

        public double TargetRedCx
        {
            get { return _cmp.TargetRedCx / 10000.0; }
            set { _cmp.TargetRedCx = (UInt16)Math.Round(value * 10000.0); NotifyPropertyChanged("TargetRedCx"); }
        }

        public double TargetRedCy
        {
            get { return _cmp.TargetRedCy / 10000.0; }
            set { _cmp.TargetRedCy = (UInt16)Math.Round(value * 10000.0); NotifyPropertyChanged("TargetRedCy"); }
        }

        public double TargetGreenCx
        {
            get { return _cmp.TargetGreenCx / 10000.0; }
            set { _cmp.TargetGreenCx = (UInt16)Math.Round(value * 10000.0); NotifyPropertyChanged("TargetGreenCx"); }
        }

        public double TargetGreenCy
        {
            get { return _cmp.TargetGreenCy / 10000.0; }
            set { _cmp.TargetGreenCy = (UInt16)Math.Round(value * 10000.0); NotifyPropertyChanged("TargetGreenCy"); }
        }

        public double TargetBlueCx
        {
            get { return _cmp.TargetBlueCx / 10000.0; }
            set { _cmp.TargetBlueCx = (UInt16)Math.Round(value * 10000.0); NotifyPropertyChanged("TargetBlueCx"); }
        }

        public double TargetBlueCy
        {
            get { return _cmp.TargetBlueCy / 10000.0; }
            set { _cmp.TargetBlueCy = (UInt16)Math.Round(value * 10000.0); NotifyPropertyChanged("TargetBlueCy"); }
        }

        public bool MaximumIntensity
        {
            get { return _cmp.MaximumIntensity; }
            set { if (_cmp.MaximumIntensity != value) { _cmp.MaximumIntensity = value; NotifyPropertyChanged("MaximumIntensity"); } }
        }

        public double TargetIntensity
        {
            get { return _cmp.TargetIntensity / 100.0; }
            // Hundredths: 80.5 is stored as 8050.
            set { _cmp.TargetIntensity = (UInt16)Math.Round(value * 100.0); NotifyPropertyChanged("TargetIntensity"); }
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

        public byte[] DataBytes => _cmp.GetBytes();

        private bool _profileSelected;

        public bool ProfileSelected
        {
            get { return _profileSelected;  }
            // Selection state kept outside _cmp, so LoadDefault, LoadProfile and DataBytes leave
            // it untouched.
            set { SetProperty(ref _profileSelected, value); }
        }
        #endregion

        #region Constructor

        public ColorManagementViewModel()
        {
            // Seeds defaults: SingleWhite, a full 255 control target, and primaries stored in
            // ten-thousandths that read back through the properties as (0.64, 0.33), (0.30, 0.60)
            // and (0.15, 0.06). The white point is left as the new object holds it.
            _cmp = new DPBColorManagementParameters();

            _cmp.CalculationSystem = DPBColorManagementParameters.CalculationSystems.SingleWhite;
            _cmp.ControlTargetR = 255;
            _cmp.ControlTargetG = 255;
            _cmp.ControlTargetB = 255;
            _cmp.TargetRedCx = 6400;
            _cmp.TargetRedCy = 3300;
            _cmp.TargetGreenCx = 3000;
            _cmp.TargetGreenCy = 6000;
            _cmp.TargetBlueCx = 1500;
            _cmp.TargetBlueCy = 600;
        }


        internal void LoadDefault(string profile)
        {
            // Each known key copies its preset into the existing _cmp. Any other string matches no
            // case, leaves _cmp as it was and still raises the refresh below.
            switch (profile)
            {
                case "CCW":
                    _cmp.Copy(DPBColorManagementParameters.PROFILE_CCW);
                    break;
                case "CWW":
                    _cmp.Copy(DPBColorManagementParameters.PROFILE_CWW);
                    break;
                case "B":
                    _cmp.Copy(DPBColorManagementParameters.PROFILE_B);
                    break;
                case "sRGB":
                    _cmp.Copy(DPBColorManagementParameters.PROFILE_SRGB);
                    break;
                case "CCW7x3":
                    _cmp.Copy(DPBColorManagementParameters.PROFILE_7X3_CW);
                    break;
                case "DCW7x4":
                    _cmp.Copy(DPBColorManagementParameters.PROFILE_7X4_CW);
                    break;
            }

            // A null property name tells bindings to re-read all properties, since the copy may
            // have changed any field.
            NotifyPropertyChanged(null);
        }

        /// <summary>
        /// Reads CCT and DUV through their getters, so the coerced CCT is used. CCTHelper converts
        /// the pair to a CIE point, and its XY is passed through CieHelper.ClampToCie. The result
        /// is written through the TargetWhite setters, which round and notify.
        /// </summary>
        private void UpdateWhitePointFromCCTDUV()
        {
            // recalculate the whitepoint
            var whitePoint = CieHelper.ClampToCie(CCTHelper.ConvertCCTDUVToCiePoint(CCT, DUV).XY);

            TargetWhiteCx = whitePoint.X;
            TargetWhiteCy = whitePoint.Y;
        }

        public void SaveProfile(string filename)
        {
            _cmp.SaveAsProfile(filename);
        }

        public void LoadProfile(string filename)
        {
            // LoadFromProfile runs before anything is copied, so if it throws, _cmp and the view
            // stay as they were.
            var cmp = DPBColorManagementParameters.LoadFromProfile(filename);
            _cmp.Copy(cmp);

            NotifyPropertyChanged(null);
        }

        #endregion

        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler? PropertyChanged;

        private void NotifyPropertyChanged(string? propName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propName));
        }

        /// <summary>
        /// Used in this class only by ProfileSelected; it assigns and notifies only when the value
        /// actually changes, and returns whether it did.
        /// </summary>
        public virtual bool SetProperty<T>(ref T item, T value, [CallerMemberName] string? propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(item, value)) return false;
            item = value;
            NotifyPropertyChanged(propertyName);
            return true;
        }

        #endregion
    }
}
