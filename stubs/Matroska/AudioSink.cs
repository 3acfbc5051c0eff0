// Stands in for the Matroska audio recorder, which nothing in the plug-in turns on: a plain
// AudioSink that takes frames of any format and writes nothing.
namespace VALMEBEX.LiveSwitch.Matroska {

    public class AudioSink : VALMEBEX.LiveSwitch.AudioSink {

        public AudioSink(string path) : base(null) {
            Path = path;
        }

        public string Path { get; private set; }

        public override string Label {
            get { return "Matroska Audio Sink (" + Path + ")"; }
        }

        public override Future<SinkOutput[]> GetOutputs() {
            var promise = new Promise<SinkOutput[]>();
            promise.Resolve(new SinkOutput[0]);
            return promise;
        }

        protected override void DoProcessFrame(AudioFrame frame, AudioBuffer inputBuffer) {
        }
    }
}
