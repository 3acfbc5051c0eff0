// Stands in for the DirectX Media Object voice-capture source (a Windows microphone with echo
// cancellation built in): there is none here, so IsSupported() answers false and making one
// fails.
using System;

namespace VALMEBEX.LiveSwitch.Dmo {

    public class VoiceCaptureSource : AudioSource {

        public static bool IsSupported() {
            return false;
        }

        public VoiceCaptureSource(bool aec) : base(new Pcm.Format(new AudioConfig(16000, 1))) {
            throw new NotSupportedException("DirectX Media Objects need Windows.");
        }

        public override string Label {
            get { return "DMO Voice Capture Source"; }
        }

        public override Future<SourceInput[]> GetInputs() {
            throw new NotSupportedException("DirectX Media Objects need Windows.");
        }
    }
}
