// Stands in for the NAudio microphone source: no microphone here, so it produces a tone
// (440 Hz at a quarter of full scale, in every channel) as 20 ms frames of 16-bit PCM in the
// config it is given, while started.
using System;

namespace VALMEBEX.LiveSwitch.NAudio {

    public class Source : AudioSource {

        private static readonly IDataBufferPool _Pool = DataBufferPool.GetTracer(typeof(Source));

        private FrameTimer _Timer;

        private long _Samples;

        public Source(AudioConfig config) : base(new Pcm.Format(config)) {
            Input = new SourceInput("test-tone", "Test Tone");
            _Timer = new FrameTimer(20, RaiseTone);
        }

        public override string Label {
            get { return "NAudio Source (Test Tone)"; }
        }

        public override Future<SourceInput[]> GetInputs() {
            var promise = new Promise<SourceInput[]>();
            promise.Resolve(new[] { new SourceInput("test-tone", "Test Tone") });
            return promise;
        }

        public override Future<object> Start() {
            _Timer.Start();
            return base.Start();
        }

        public override Future<object> Stop() {
            _Timer.Stop();
            return base.Stop();
        }

        protected override void DoDestroy() {
            _Timer.Stop();
        }

        // The data is freed right after RaiseFrame returns.
        private void RaiseTone() {
            int rate = Config.ClockRate, channels = Config.ChannelCount, samples = rate / 50;
            var data = _Pool.Take(samples * channels * 2, true, false);
            for (var i = 0; i < samples; i++) {
                var value = (int)(8192 * Math.Sin(2 * Math.PI * 440 * (_Samples + i) / rate));
                for (var channel = 0; channel < channels; channel++) {
                    data.Write16(value, (i * channels + channel) * 2);
                }
            }
            var frame = new AudioFrame(20, new AudioBuffer(data, OutputFormat)) { Timestamp = _Samples };
            _Samples += samples;
            RaiseFrame(frame);
            data.Free();
        }
    }
}
