using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace ZensaTra.GuiComponents.CurveDiagram
{
    /// <summary> Interaction logic for CurveDiagram.xaml </summary>
    public partial class CurveDiagram : UserControl
    {
        // Constants

        /// <summary> Height of the diagram. </summary>
        internal const double DIAGRAM_HEIGHT = 512;

        /// <summary> Width of the diagram. </summary>
        internal const double DIAGRAM_WIDTH = 512;
        
        /// <summary> Horizontal offset from the x axis. </summary>
        internal const double DIAGRAM_OFFSET_X = 48;

        /// <summary> Vertical offset from the y axis. </summary>
        internal const double DIAGRAM_OFFSET_Y = 0;

        // Dependency Properties

        /// <summary> Determine weather the logarithmic scaling is used. </summary>
        public static DependencyProperty IsLogarithmicProperty;

        /// <summary> Determine weather to the axis labels. </summary>
        public static DependencyProperty ShowAxesLabelsProperty;

        /// <summary> Determine weather to show the grid. </summary>
        public static DependencyProperty ShowGridProperty;

        /// <summary> Determine weather to use logarithmic scaling. </summary>
        public bool IsLogarithmic
        {
            get { return (bool)GetValue(IsLogarithmicProperty); }
            set { SetValue(IsLogarithmicProperty, value); }
        }
 
        /// <summary> Determine weather to show the axes labels. </summary>
        public bool ShowAxesLabels
        {
            get { return (bool) GetValue(ShowAxesLabelsProperty); }
            set { SetValue(ShowAxesLabelsProperty, value); }
        }

        /// <summary> Determine weather to show the grid. </summary>
        public bool ShowGrid
        {
            get { return (bool) GetValue(ShowGridProperty); }
            set { SetValue(ShowGridProperty, value); }
        }

        // Member variables

        /// <summary> The curves, that are displayed in the diagram. </summary>
        public LinkedList<DiagramCurve> _curves;

        /// <summary> Constructor for the CurveDiagram class. </summary>
        public CurveDiagram()
        {
            // The list must exist before InitializeComponent, because XAML may set IsLogarithmic
            // and its callback enumerates _curves.
            _curves = new LinkedList<DiagramCurve>();
            InitializeComponent();
        }

        /// <summary> Static constructor of the of the CurveDiagram class. </summary>
        static CurveDiagram()
        {
            // Registered without metadata; its default and change callback come from the override
            // at the end of this constructor.
            IsLogarithmicProperty = DependencyProperty.Register("IsLogarithmic", typeof(bool), typeof(CurveDiagram));

            // AffectsRender makes a change of this flag trigger a new render pass.
            ShowAxesLabelsProperty = DependencyProperty.Register("ShowAxesLabels", typeof(bool), typeof(CurveDiagram), 
                new FrameworkPropertyMetadata() { DefaultValue = true, AffectsRender = true });

            ShowGridProperty = DependencyProperty.Register("ShowGrid", typeof(bool), typeof(CurveDiagram),
                new FrameworkPropertyMetadata() { DefaultValue = true, AffectsRender = true });

            // Defaults to true, so a new diagram shows the logarithmic form of each curve.
            PropertyMetadata isLogarithmicMetaData = new FrameworkPropertyMetadata()
            {
                DefaultValue = true,

                PropertyChangedCallback = new PropertyChangedCallback(
                    (d, eArgs) => { (d as CurveDiagram)?.ReloadCurves((bool) eArgs.NewValue); })
            };

            IsLogarithmicProperty.OverrideMetadata(typeof(CurveDiagram), isLogarithmicMetaData);
        }

        /// <summary> Adds a curve to the diagram. </summary>
        public void AddCurve(DiagramCurve curve)
        {
            // Invariant: for each curve in _curves, exactly one of its two visuals is on the
            // canvas, the one matching IsLogarithmic.
            _curves.AddLast(curve);

            if (IsLogarithmic)
            {
                _canvas.Children.Add(curve.LogarithmicCurve);
            }
            else
            {
                _canvas.Children.Add(curve.Curve);
            }
        }

        /// <summary> Removes the curve from the diagram. </summary>
        public void RemoveCurve(DiagramCurve curve)
        {
            // Only the visual for the current scaling is on the canvas, so only that one is
            // removed.
            if (IsLogarithmic)
            {
                _canvas.Children.Remove(curve.LogarithmicCurve);
            }
            else
            {
                _canvas.Children.Remove(curve.Curve);
            }

            _curves.Remove(curve);
        }

        /// <summary> Removes all curves from the diagram. </summary>
        public void RemoveAllCurves()
        {
            // Canvas elements are removed while the list is still filled; the list is cleared only
            // afterwards.
            foreach (DiagramCurve curve in _curves)
            {
                if (IsLogarithmic)
                {
                    _canvas.Children.Remove(curve.LogarithmicCurve);
                }
                else
                {
                    _canvas.Children.Remove(curve.Curve);
                }
            }

            _curves.Clear();
        }

        /// <summary> Reloads all curves that are currently added to the diagram. </summary>
        private void ReloadCurves(bool logarithmic)
        {
            // WPF raises the callback only when the value actually changes, so each curve swaps
            // visuals once and none is added twice.
            if (logarithmic)
            {
                foreach (DiagramCurve curve in _curves)
                {
                    _canvas.Children.Remove(curve.Curve);
                    _canvas.Children.Add(curve.LogarithmicCurve);
                }
            }
            else
            {
                foreach (DiagramCurve curve in _curves)
                {
                    _canvas.Children.Remove(curve.LogarithmicCurve);
                    _canvas.Children.Add(curve.Curve);
                }
            }
        }
    }
}
