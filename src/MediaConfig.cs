namespace VALMEBEX.LiveSwitch {
	/// <summary>
	/// Base for the audio and video configurations: the clock rate they share.
	/// </summary>
	public abstract class MediaConfig<T> : IEquivalent<T>
		where T : MediaConfig<T> {

		public int ClockRate { get; private set; }

		protected MediaConfig(int clockRate) {
			ClockRate = clockRate;
		}

		/// <summary>
		/// Equivalent when the other configuration is not null and has the same clock rate.
		/// </summary>
		public virtual bool IsEquivalent(T config) {
			return config != null && ClockRate == config.ClockRate;
		}
	}
}
