/*
 * Event data for stepping a numeric value up or down: it carries the direction and the old value,
 * and lets a handler replace NewValue, which starts equal to OldValue, and set IsHandled.
 */
using System;

namespace ZensaTra.GuiComponents.Numeric
{
    public class DoubleNumericUpDownEventArgs : EventArgs
    {
        /// <summary>
        /// Pass one of these as the constructor's direction; true maps to IsUp.
        /// </summary>
        public const bool DIRECTION_UP = true;
        public const bool DIRECTION_DOWN = false;

        private bool _direction;
        private double _oldValue;
        private double _newValue;
        private bool _handled;

        public bool IsUp => _direction;
        public bool IsDown => !_direction;
        public double OldValue => _oldValue;
        public double NewValue
        {
            get => _newValue;
            set => _newValue = value;
        }

        public bool IsHandled
        {
            get => _handled;
            set => _handled = value;
        }

        public DoubleNumericUpDownEventArgs(bool direction, double oldValue)
        {
            _direction = direction;
            _oldValue = oldValue;
            _newValue = oldValue;
        }
    }
}
