using System;

namespace VALMEBEX.LiveSwitch {

    /// <summary>
    /// Raw audio in and out: scales each frame by a factor (gain or volume) and reports its level,
    /// the root mean square of the scaled samples as a fraction of full scale.
    /// </summary>
    internal class AudioTap : AudioPipe {

        private static readonly IDataBufferPool _Pool = DataBufferPool.GetTracer(typeof(AudioTap));

        private Function0<double> _Factor;

        private Action1<double> _OnLevel;

        public AudioTap(AudioConfig config, Function0<double> factor, Action1<double> onLevel)
            : base(new Pcm.Format(config), new Pcm.Format(config)) {
            _Factor = factor;
            _OnLevel = onLevel;
        }

        public override string Label {
            get { return "Audio Tap"; }
        }

        // The scaled data is freed right after RaiseFrame returns.
        protected override void DoProcessFrame(AudioFrame frame, AudioBuffer inputBuffer) {
            var input = inputBuffer.DataBuffer;
            var output = _Pool.Take(input.Length, true, false);
            var factor = _Factor();
            double sum = 0;
            for (var i = 0; i + 1 < input.Length; i += 2) {
                var sample = Math.Max(-32768, Math.Min(32767, Math.Round((short)input.Read16(i) * factor)));
                output.Write16((int)sample, i);
                sum += sample * sample;
            }
            _OnLevel(input.Length < 2 ? 0 : Math.Sqrt(sum / (input.Length / 2)) / 32768);
            frame.AddBuffer(new AudioBuffer(output, OutputFormat));
            RaiseFrame(frame);
            output.Free();
        }
    }
}
