/*
 * Moves a drawable along a curve on a timer. Each tick advances a curve parameter by velocity
 * times the time since the last tick, wraps it into the curve's parameter range, and writes the
 * evaluated point to the drawable's Position.
 */
using System.Threading;

using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

using System.Diagnostics;


namespace BrareRio.Analysis.Context3d
{
    public class TestAnimation1
    {
        Drawable _worldObject { get; set; }
        Timer _timer;
        int _timerPeriod;
        Curve _curve;
        double _cStart;
        double _cEnd;
        double _cRange;
        double _velocity;
        double _s;
        Stopwatch _stopwatch;

        /// <summary>
        /// Bound curves run between their end parameters, and unbound ones from 0 over one period;
        /// the timer is created stopped and fires only after Start.
        /// </summary>
        public TestAnimation1(Drawable drawable, Curve curve, double velocity, int timerPeriod)
        {
            _worldObject = drawable;
            _curve = curve;
            if (_curve.IsBound)
            {
                _cStart = _curve.GetEndParameter(0);
                _cEnd = _curve.GetEndParameter(1);
            }
            else
            {
                _cStart = 0.0;
                _cEnd = _curve.Period;
            }
            _cRange = _cEnd - _cStart;
            _velocity = velocity;
            _timerPeriod = timerPeriod;
            _timer = new Timer(OnTimerEvent, null, Timeout.Infinite, _timerPeriod);

            _s = 0.0;

            this._stopwatch = new Stopwatch();
            // Started here, so the first tick also counts the time between construction and Start.
            this._stopwatch.Start();
        }

        public void Start()
        {
            _timer.Change(0, _timerPeriod);
        }

        private void OnTimerEvent(object state)
        {
            this._stopwatch.Stop();
            double elapsedMillieseconds = this._stopwatch.Elapsed.TotalMilliseconds;
            // Milliseconds become seconds, so velocity is in parameter units per second: 2 at 50
            // ms adds 0.1.
            double dist = _velocity * elapsedMillieseconds * 0.001;
            this._s += dist;

            // Wraps past the end back toward the start; with a range of 10, 10.3 becomes 0.3.
            while (this._s > _cRange - 0.000001)
            {
                this._s -= this._cRange;
            }

            // false evaluates the raw parameter; this runs on a thread-pool thread, not on Revit's
            // UI thread.
            XYZ nextStep = _curve.Evaluate(_cStart + _s, false);
            _worldObject.Position = nextStep;
            this._stopwatch.Restart();
        }


        private void RepaintRevitThread(UIApplication uiApp, object o)
        {
            uiApp.ActiveUIDocument.RefreshActiveView();
        }

        /// <summary>
        /// Stops further ticks; the drawable keeps its last position.
        /// </summary>
        public void Dispose()
        {
            _timer.Dispose();
        }


    }
}
