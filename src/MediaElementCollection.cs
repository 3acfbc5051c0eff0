using System;

namespace VALMEBEX.LiveSwitch {

    /// <summary>
    /// The connected elements on one side of an element. Adding replaces the array, so a frame
    /// raised while another thread connects walks a complete snapshot.
    /// </summary>
    public abstract class MediaElementCollection<T> where T : class {

        private T[] _Values = new T[0];

        private object _Lock = new object();

        public T[] Values {
            get { return _Values; }
        }

        public bool Add(T value) {
            lock (_Lock) {
                if (Array.IndexOf(_Values, value) >= 0) {
                    return false;
                }
                var values = new T[_Values.Length + 1];
                _Values.CopyTo(values, 0);
                values[_Values.Length] = value;
                _Values = values;
                return true;
            }
        }
    }
}
