/*
 * Map control that holds a list of custom pins and exposes events for pin selection, updates and
 * visible-region changes, which outside code raises through the public Fire methods. Replacing the
 * pin list raises a property change named CustomPins. The region event is sent either at once or
 * debounced, so only the last request within 500 ms is reported; a single timer and a running flag
 * hold that debounce state.
 */
using Nortetec.Enums;
using Nortetec.Models.Gui;
using System.Collections.Generic;
using System.Threading;
using Xamarin.Forms.Maps;

namespace Nortetec.Controls
{
    public class CustomMap : Map
    {
        public event System.EventHandler<CustomPin> PinSelected;

        public event System.EventHandler PinDeselected;
        public event System.EventHandler UpdateStarted;

        public event System.EventHandler UpdateFinished;

        public event System.EventHandler<MapSpan> VisibleRegionChanged; 

        private List<CustomPin> _customPins;

        private Timer _timer;

        private bool _timerIsRunning;

        public CustomMap()
        {
            IsShowingUser = false;
            MapType = MapType.Street;
        }

        /// <summary>
        /// Never returns null: a missing list is created on first read, and setting null stores a
        /// new empty list.
        /// </summary>
        public List<CustomPin> CustomPins
        {
            get
            {
                if (_customPins == null)
                {
                    _customPins = new List<CustomPin>();
                }

                return _customPins;
            }

            set
            {
                if (value == null)
                {
                    _customPins = new List<CustomPin>();
                }
                else
                {
                    _customPins = value;
                }

                FireCustomPinsChanged();
            }
        }

        /// <summary>
        /// The setter calls this, but changing the list in place with Add or Remove raises nothing,
        /// so call it directly afterwards.
        /// </summary>
        public void FireCustomPinsChanged()
        {
            OnPropertyChanged("CustomPins");
        }

        public void FirePinSelected(CustomPin customPin = null)
        {
            PinSelected?.Invoke(this, customPin);
        }

        public void FirePinDeselected()
        {
            PinDeselected?.Invoke(this, null);
        }

        public void FireUpdateStarted()
        {
            UpdateStarted?.Invoke(this, null);
        }

        public void FireUpdateFinished()
        {
            UpdateFinished?.Invoke(this, null);
        }

        /// <summary>
        /// Example: calls at 0 ms and 300 ms leave only the second timer, which reports once at 800
        /// ms. VisibleRegion is read when the timer fires, not when the call was made.
        /// </summary>
        public void FireVisibleRegionChanged(bool immediately = false)
        {
            if (immediately)
                VisibleRegionChanged?.Invoke(this, VisibleRegion);
            else
            {
                if (_timerIsRunning)
                {
                    // Dispose stops the old timer from ever firing, so a superseded region is
                    // never reported, and releases it.
                    _timer?.Dispose();
                    _timer = null;
                }
                _timerIsRunning = true;
                // Declared before the assignment so the callback can dispose its own timer.
                Timer timer = null;
                timer = _timer = new Timer(
                    state =>
                    {
                        VisibleRegionChanged?.Invoke(this, VisibleRegion);
                        timer.Dispose();
                        // A timer started while this one fired keeps its state, so it can still
                        // be stopped.
                        if (_timer == timer)
                        {
                            _timerIsRunning = false;
                            _timer = null;
                        }
                    }, null, 500, Timeout.Infinite);
            }

        }
    }
}
