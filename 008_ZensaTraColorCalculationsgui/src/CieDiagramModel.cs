using System;
using System.Collections.Generic;
using System.Windows;
using ZensaTra.ColorCalculations.gui.Elements;

namespace ZensaTra.ColorCalculations.gui
{
    /// <summary>
    /// The elements a CIE diagram shows, in drawing order.
    /// </summary>
    public class CieDiagramModel
    {
        private readonly List<CieElement> _elements = new List<CieElement>();

        public IEnumerable<CieElement> Elements => _elements;

        public event EventHandler ElementMoved;
        public event EventHandler ElementListChanged;
        public event EventHandler VisualsNeedUpdate;

        public void AddElement(CieElement element)
        {
            _elements.Add(element);
            element.VisibilityChanged += (s, e) => VisualsNeedUpdate?.Invoke(s, e);
            ElementListChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Moves an element, or a polygon's corner, to a point of the diagram.
        /// </summary>
        public void MoveElement(CieElement element, Point position)
        {
            element.Position = position;
            ElementMoved?.Invoke(element, EventArgs.Empty);
        }
    }
}
