using System;
using System.Collections.Generic;
using System.Threading;

namespace VALMEBEX.LiveSwitch {
    /// <summary>
    /// Runs an action on each enqueued item, in order, on one background worker thread.
    /// </summary>
    public class DispatchQueue<T> {

        private static ILog _Log = Log.GetLogger(typeof(DispatchQueue<T>));

        private readonly object _Lock = new object();
        private readonly Queue<T> _Items = new Queue<T>();
        private readonly Action1<T> _Action;
        private bool _Busy;
        private bool _Destroyed;

        public DispatchQueue(Action1<T> action) {
            _Action = action;
            new Thread(Run) { IsBackground = true, Name = "DispatchQueue" }.Start();
        }

        public void Enqueue(T item) {
            lock (_Lock) {
                _Items.Enqueue(item);
                Monitor.PulseAll(_Lock);
            }
        }

        /// <summary>
        /// Blocks until every item enqueued so far has been processed, or the queue is destroyed.
        /// </summary>
        public void WaitForDrain() {
            lock (_Lock) {
                while ((_Items.Count > 0 || _Busy) && !_Destroyed) {
                    Monitor.Wait(_Lock);
                }
            }
        }

        /// <summary>
        /// Stops the worker after the item it is on; items still queued are dropped.
        /// </summary>
        public void Destroy() {
            lock (_Lock) {
                _Destroyed = true;
                _Items.Clear();
                Monitor.PulseAll(_Lock);
            }
        }

        private void Run() {
            while (true) {
                T item;
                lock (_Lock) {
                    while (_Items.Count == 0 && !_Destroyed) {
                        Monitor.Wait(_Lock);
                    }
                    if (_Destroyed) {
                        return;
                    }
                    item = _Items.Dequeue();
                    _Busy = true;
                }
                try {
                    _Action(item);
                } catch (Exception ex) {
                    // One failing item must not stop the items behind it.
                    _Log.Error("Dispatch queue action failed.", ex);
                } finally {
                    lock (_Lock) {
                        _Busy = false;
                        Monitor.PulseAll(_Lock);
                    }
                }
            }
        }
    }
}
