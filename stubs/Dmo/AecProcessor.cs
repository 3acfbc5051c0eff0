// Stands in for the DirectX Media Object echo canceller (Windows only): there is none here, so
// IsSupported() answers false and making one fails.
using System;

namespace VALMEBEX.LiveSwitch.Dmo {

    public class AecProcessor : AecPipe {

        public static bool IsSupported() {
            return false;
        }

        public AecProcessor() : base(new AudioConfig(16000, 1)) {
            throw new NotSupportedException("DirectX Media Objects need Windows.");
        }

        public override string Label {
            get { return "DMO AEC Processor"; }
        }

        protected override void DoProcessFrame(AudioFrame frame, AudioBuffer inputBuffer) {
            throw new NotSupportedException("DirectX Media Objects need Windows.");
        }
    }
}
