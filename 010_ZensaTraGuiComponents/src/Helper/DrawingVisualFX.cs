/*
 * Makes a DrawingVisual's protected VisualEffect settable from outside through a public Effect
 * property.
 */
using System.Windows.Media;
using System.Windows.Media.Effects;

namespace ZensaTra.GuiComponents.Helper
{
    public class DrawingVisualFX : DrawingVisual
    {
        public Effect Effect
        {
            get => this.VisualEffect;
            set => this.VisualEffect = value;
        }
    }
}
