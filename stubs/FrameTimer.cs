// Stands in for the capture clock of a device (camera, screen grabber, microphone): the device
// stand-ins produce a frame on each tick of this timer while they are started.
using System;
using System.Threading;

namespace VALMEBEX.LiveSwitch {

    /// <summary>
    /// Calls back every interval while started. A tick that comes while the last one still runs is
    /// skipped, and Stop returns only once a running tick is done, so frames never overlap and
    /// none follows Stop.
    /// </summary>
    internal class FrameTimer {

        private readonly object _Lock = new object();

        private readonly object _Busy = new object();

        private readonly Action0 _Tick;

        private readonly int _Interval;

        private Timer _Timer;

        public FrameTimer(double interval, Action0 tick) {
            _Interval = Math.Max(1, (int)interval);
            _Tick = tick;
        }

        public void Start() {
            lock (_Lock) {
                if (_Timer == null) {
                    _Timer = new Timer(Tick, null, 0, _Interval);
                }
            }
        }

        public void Stop() {
            lock (_Lock) {
                if (_Timer != null) {
                    _Timer.Dispose();
                    _Timer = null;
                }
            }
            lock (_Busy) {
            }
        }

        private void Tick(object state) {
            if (!Monitor.TryEnter(_Busy)) {
                return;
            }
            try {
                if (_Timer != null) {
                    _Tick();
                }
            } catch (Exception ex) {
                Log.Error("A device frame failed.", ex);
            } finally {
                Monitor.Exit(_Busy);
            }
        }
    }
}
