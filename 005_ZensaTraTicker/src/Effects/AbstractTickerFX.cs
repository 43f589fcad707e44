/*
 * Base for the ticker effects. A subclass reports how many steps its movement takes (StepCount)
 * and renders one bitmap per GetNextStep call, calling StepLength each frame to learn how far to
 * move. UpdateTiming turns the wanted duration into a frame rate within
 * MIN_FRAMERATE..MAX_FRAMERATE plus a step pattern. When the movement is too slow it spreads one
 * step over several frames, and when too fast it moves several pixels per frame. Setting
 * TimeDuration, FrameRate or Factor, or a change on the text, reruns it and raises PropertyChanged
 * for the three timing properties.
 */
using System;
using System.ComponentModel;
using System.Drawing;

namespace ZensaTra.Ticker.Effects
{
    public abstract class AbstractTickerFX : INotifyPropertyChanged
    {
        public static double MIN_FRAMERATE = 10.0D;

        private static double DEFAULT_FRAMERATE = 30.0D;

        public static Int32 MAX_FRAMERATE = 40;

        protected Point _currentPos;

        protected TickerText _text;

        // time & speed
        private bool _defineTime = true;

        private int _timeDuration = 5000;

        private Double _frameRate = DEFAULT_FRAMERATE;

        /// <summary>
        /// Step pattern written by UpdateTiming: 0 means no movement, a value -n means one pixel
        /// every n frames, and a value n above 0 means n pixels every frame.
        /// </summary>
        private Int32 _factor = 1;

        /// <summary>
        /// Frames counted since the last move; StepLength resets it, and the start value 1 lets the
        /// first call move when _divider is 1.
        /// </summary>
        protected Int32 _divCount = 1;

        protected Int32 _divider = 1;

        protected Int32 _multiplier = 1;

        public bool DefineTime
        {
            get
            {
                return _defineTime;
            }
        }

        public int TimeDuration
        {
            get
            {
                return _timeDuration;
            }
            set
            {
                _timeDuration = value;
                UpdateTiming();
            }
        }

        public Double FrameRate
        {
            get
            {
                return _frameRate;
            }
            set
            {
                // Out-of-range values are clamped, e.g. 60 becomes 40. While _defineTime is true,
                // the UpdateTiming call below derives the rate from TimeDuration and StepCount
                // again, replacing the value stored here.
                if (value < MIN_FRAMERATE)
                {
                    _frameRate = MIN_FRAMERATE;
                }
                else if (value > MAX_FRAMERATE)
                {
                    _frameRate = MAX_FRAMERATE;
                }
                else
                {
                    _frameRate = value;
                }
                UpdateTiming();
            }
        }

        public Double FrameDuration
        {
            get
            {
                return 1000.0D / _frameRate;
            }
        }

        public Int32 Factor
        {
            get
            {
                return _factor;
            }
            set
            {
                _factor = value;
                if (_factor < -1)
                {
                    _divider = -1 * _factor;
                    _multiplier = 1;
                }
                else if (_factor == 0)
                {
                    _divider = _multiplier = 1;
                }
                else
                {
                    _divider = 1;
                    _multiplier = _factor;
                }
                UpdateTiming();
            }
        }

        public Int32 FrameCount
        {
            get
            {
                // Frames for the whole movement: 20 steps at _divider 3 give 60 frames, 500 steps
                // at _multiplier 3 give 166 by integer division, and factor 0 gives none.
                if (_factor == 0)
                {
                    return 0;
                }
                if (_divider > 1)
                {
                    return StepCount * _divider;
                }
                return StepCount / _multiplier;
            }
        }

        protected AbstractTickerFX(TickerText text)
        {
            _text = text;
            // A change of the text can alter StepCount, so the timing is recomputed; until a
            // setter or this event runs, the timing fields keep their initial values.
            text.PropertyChanged += (sender, eArgs) =>
                {
                    UpdateTiming();
                };
        }

        public abstract Int32 StepCount
        {
            get;
        }

        /// <returns>Name of the effect.</returns>
        public abstract String Name
        {
            get;
        }

        /// <returns>New bitmap containing only the text on a black background.</returns>
        public abstract Bitmap GetNextStep();

        /// <summary>
        /// Initializes internal states.
        /// </summary>
        public abstract void Init();

        // HELPER
        /// <returns>Value to add to the current step.</returns>
        public int StepLength()
        {
            // Returns _multiplier on every _divider-th call and 0 otherwise. With _divider 3 and
            // _divCount starting at 1, the calls return 0, 0, then _multiplier, so the subclass
            // draws the same position for three frames.
            Int32 length = 0;
            if (_divCount >= _divider)
            {
                length = _multiplier;
                _divCount = 0;
            }
            _divCount++;
            return length;
        }

        private void UpdateTiming()
        {
            if (_defineTime)
            {
                // No time or no movement: factor 0 and a fixed 25 fps, which makes FrameCount 0.
                if (_timeDuration == 0 || StepCount == 0)
                {
                    _divider = _multiplier = 1;
                    _frameRate = 25.0D;
                    _factor = 0;
                }
                else
                {
                    // Steps per second needed for the duration. 20 steps in 5000 ms give 4, below
                    // 10, so _divider = ceil(10/4) = 3, rate 12 and factor -3. 500 steps give 100,
                    // above 40, so _multiplier = ceil(100/40) = 3, rate 33.3 and factor 3.
                    double speed = StepCount * 1000.0D / _timeDuration;
                    if (speed < MIN_FRAMERATE) // slower
                    {
                        _divider = (Int32)Math.Ceiling(MIN_FRAMERATE / speed);
                        _frameRate = speed * _divider;
                        _multiplier = 1;
                        _factor = -_divider;
                    }
                    else if (speed > MAX_FRAMERATE) // faster
                    {
                        _multiplier = (Int32)Math.Ceiling(speed / MAX_FRAMERATE);
                        _frameRate = speed / _multiplier;
                        _divider = 1;
                        _factor = _multiplier;
                    }
                    else
                    {
                        _frameRate = speed;
                        _factor = _divider = _multiplier = 1;
                    }
                }
            }
            else
            {
                // Reverse direction, where the duration follows from rate and step pattern, e.g.
                // 100 steps at 20 fps with factor 1 give 5000 ms.
                if (_factor == 0)
                {
                    _timeDuration = 0;
                }
                else if (_divider > 1)
                {
                    _timeDuration = (Int32)Math.Round(StepCount * 1000 * _divider / _frameRate); // slower
                }
                else
                {
                    _timeDuration = (Int32)Math.Round(StepCount * 1000 / (_multiplier * _frameRate)); // faster
                }
            }
            FirePropertyChanged("TimeDuration");
            FirePropertyChanged("FrameRate");
            FirePropertyChanged("Factor");
        }

        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        protected void FirePropertyChanged(String name)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }

        #endregion
    }
}
