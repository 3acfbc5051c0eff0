/*
 * Wraps a libvpx temporal layering mode as its integer Value; the private constructor leaves
 * NoLayering, with value 0, as the only instance.
 */
namespace VALMEBEX.LiveSwitch.Vpx {
    /// <summary>
    /// libvpx's temporal layering mode.
    /// </summary>
    public sealed class TemporalLayerMode {

        /// <summary>
        /// Made once, so NoLayering returns this same instance on every call.
        /// </summary>
        private static readonly TemporalLayerMode _NoLayering = new TemporalLayerMode(0);

        public int Value { get; private set; }

        private TemporalLayerMode(int value) {
            Value = value;
        }

        public static TemporalLayerMode NoLayering {
            get { return _NoLayering; }
        }
    }
}
