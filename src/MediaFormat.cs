using System;

namespace VALMEBEX.LiveSwitch {

    /// <summary>
    /// What a buffer holds: a codec or raw sample layout, by name, at a clock rate.
    /// </summary>
    public abstract class MediaFormat<TFormat> : IEquivalent<TFormat>
        where TFormat : MediaFormat<TFormat> {

        public string Name { get; private set; }

        public int ClockRate { get; private set; }

        protected MediaFormat(string name, int clockRate) {
            Name = name;
            ClockRate = clockRate;
        }

        // Names compare without case, as in SDP.
        public virtual bool IsEquivalent(TFormat format) {
            return format != null && string.Equals(Name, format.Name, StringComparison.OrdinalIgnoreCase) && ClockRate == format.ClockRate;
        }
    }
}
