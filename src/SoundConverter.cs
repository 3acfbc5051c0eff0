using System;

namespace VALMEBEX.LiveSwitch {

    /// <summary>
    /// Turns raw audio of whatever config the frame's newest buffer has into its output config:
    /// the rate by linear interpolation between samples, the channel count by averaging the input
    /// channels (or copying one). Audio already in the output config passes as it is.
    /// </summary>
    public class SoundConverter : AudioPipe {

        private static readonly IDataBufferPool _Pool = DataBufferPool.GetTracer(typeof(SoundConverter));

        public SoundConverter(AudioConfig outputConfig) : base(null, new Pcm.Format(outputConfig)) {
        }

        public override string Label {
            get { return "Sound Converter (" + OutputConfig + ")"; }
        }

        // The converted data is freed right after RaiseFrame returns.
        protected override void DoProcessFrame(AudioFrame frame, AudioBuffer inputBuffer) {
            var input = inputBuffer.Format.Config;
            if (input.IsEquivalent(OutputConfig)) {
                RaiseFrame(frame);
                return;
            }
            var data = inputBuffer.DataBuffer;
            int inChannels = input.ChannelCount, outChannels = OutputConfig.ChannelCount;
            var inSamples = data.Length / 2 / inChannels;
            var outSamples = (int)((long)inSamples * OutputConfig.ClockRate / input.ClockRate);
            var output = _Pool.Take(outSamples * outChannels * 2, true, false);
            for (var i = 0; i < outSamples; i++) {
                var position = (double)i * input.ClockRate / OutputConfig.ClockRate;
                var index = (int)position;
                var next = Math.Min(index + 1, inSamples - 1);
                var fraction = position - index;
                for (var channel = 0; channel < outChannels; channel++) {
                    var value = Read(data, index, channel, inChannels, outChannels) * (1 - fraction)
                        + Read(data, next, channel, inChannels, outChannels) * fraction;
                    output.Write16((int)Math.Round(value), (i * outChannels + channel) * 2);
                }
            }
            frame.AddBuffer(new AudioBuffer(output, OutputFormat));
            RaiseFrame(frame);
            output.Free();
        }

        // The sample of the same channel when the counts match, else the mean of all channels.
        private static double Read(DataBuffer data, int sample, int channel, int inChannels, int outChannels) {
            if (inChannels == outChannels) {
                return (short)data.Read16((sample * inChannels + channel) * 2);
            }
            double sum = 0;
            for (var c = 0; c < inChannels; c++) {
                sum += (short)data.Read16((sample * inChannels + c) * 2);
            }
            return sum / inChannels;
        }
    }
}
