using System.Windows;
using System.Windows.Controls;

namespace ZensaTra.GuiComponents.ColorPicker
{
    public partial class RGBValuesColorSelector : UserControl
    {
        /// <summary>
        /// SelectedColor and the R, G, B properties update each other; setting a component rebuilds
        /// the colour, which writes the same byte back, and WPF stops there because the value did
        /// not change.
        /// </summary>
        public static DependencyProperty SelectedColorProperty =
                        DependencyProperty.Register("SelectedColor", typeof(System.Windows.Media.Color),
                                typeof(RGBValuesColorSelector),
                                new PropertyMetadata(System.Windows.Media.Colors.Black, SelectedColorChanged));
        private static DependencyProperty SelectedColorRProperty =
                        DependencyProperty.Register("SelectedColorR", typeof(byte),
                                typeof(RGBValuesColorSelector),
                                new PropertyMetadata((byte)0, ColorComponentChanged));
        private static DependencyProperty SelectedColorGProperty =
                        DependencyProperty.Register("SelectedColorG", typeof(byte),
                                typeof(RGBValuesColorSelector),
                                new PropertyMetadata((byte)0, ColorComponentChanged));
        private static DependencyProperty SelectedColorBProperty =
                        DependencyProperty.Register("SelectedColorB", typeof(byte),
                                typeof(RGBValuesColorSelector),
                                new PropertyMetadata((byte)0, ColorComponentChanged));
        
        public System.Windows.Media.Color SelectedColor
        {
            get => (System.Windows.Media.Color)this.GetValue(SelectedColorProperty);
            set => this.SetValue(SelectedColorProperty, value);
        }

        /// <summary>
        /// Private and bound only from this control's XAML through ElementName; the bindings can
        /// still reach them through the registered properties.
        /// </summary>
        private byte SelectedColorR
        {
            get => (byte)this.GetValue(SelectedColorRProperty);
            set => this.SetValue(SelectedColorRProperty, value);
        }

        private byte SelectedColorG
        {
            get => (byte)this.GetValue(SelectedColorGProperty);
            set => this.SetValue(SelectedColorGProperty, value);
        }

        private byte SelectedColorB
        {
            get => (byte)this.GetValue(SelectedColorBProperty);
            set => this.SetValue(SelectedColorBProperty, value);
        }

        public RGBValuesColorSelector()
        {
            InitializeComponent();
        }

        // ***************************************************************************
        private static void ColorComponentChanged(DependencyObject depObj,
                                                  DependencyPropertyChangedEventArgs eArgs)
        {
            RGBValuesColorSelector cs = depObj as RGBValuesColorSelector;
            if (cs != null)
            {
                // FromRgb gives alpha 255, so any alpha on an incoming SelectedColor is lost after
                // the next component edit.
                cs.SelectedColor = System.Windows.Media.Color.FromRgb(cs.SelectedColorR,
                                                               cs.SelectedColorG,
                                                               cs.SelectedColorB);
            }
        }

        private static void SelectedColorChanged(DependencyObject depObj,
                                                 DependencyPropertyChangedEventArgs eArgs)
        {
            // Each assignment below fires ColorComponentChanged, which rebuilds SelectedColor from
            // a mix of new and old components until the last one is set.
            RGBValuesColorSelector cs = depObj as RGBValuesColorSelector;
            if ((cs != null) && (eArgs.NewValue is System.Windows.Media.Color))
            {
                var col = (System.Windows.Media.Color)eArgs.NewValue;
                cs.SelectedColorR = col.R;
                cs.SelectedColorG = col.G;
                cs.SelectedColorB = col.B;
            }
        }
    }
}
