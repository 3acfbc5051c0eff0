// Stands in for the NAudio speaker sink: no speaker here, so it takes 16-bit PCM frames in the
// config it is given and drops them.
namespace VALMEBEX.LiveSwitch.NAudio {

    public class Sink : AudioSink {

        public Sink(AudioConfig config) : base(new Pcm.Format(config)) {
            Output = new SinkOutput("null-speaker", "Null Speaker");
        }

        public override string Label {
            get { return "NAudio Sink (Null Speaker)"; }
        }

        public override Future<SinkOutput[]> GetOutputs() {
            var promise = new Promise<SinkOutput[]>();
            promise.Resolve(new[] { new SinkOutput("null-speaker", "Null Speaker") });
            return promise;
        }

        protected override void DoProcessFrame(AudioFrame frame, AudioBuffer inputBuffer) {
        }
    }
}
