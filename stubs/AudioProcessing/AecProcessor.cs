// Stands in for the native echo canceller (no served package provides one): a pass-through
// AecPipe, raw audio of its config in and out unchanged.
namespace VALMEBEX.LiveSwitch.AudioProcessing {

    public class AecProcessor : AecPipe {

        public AecProcessor(AudioConfig config) : base(config) {
        }

        public override string Label {
            get { return "AEC Processor (Pass-Through)"; }
        }

        protected override void DoProcessFrame(AudioFrame frame, AudioBuffer inputBuffer) {
            RaiseFrame(frame);
        }
    }
}
