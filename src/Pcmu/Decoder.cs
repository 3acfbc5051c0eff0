namespace VALMEBEX.LiveSwitch.Pcmu {

    /// <summary>
    /// Decodes G.711 mu-law to 16-bit PCM.
    /// </summary>
    public class Decoder : AudioDecoder {

        private static readonly IDataBufferPool _Pool = DataBufferPool.GetTracer(typeof(Decoder));

        public Decoder(AudioConfig config) : base(new AudioFormat("PCMU", config), new Pcm.Format(config)) {
        }

        public override string Label {
            get { return "PCMU Decoder"; }
        }

        // The decoded data is freed right after RaiseFrame returns.
        protected override void DoProcessFrame(AudioFrame frame, AudioBuffer inputBuffer) {
            var input = inputBuffer.DataBuffer;
            var output = _Pool.Take(input.Length * 2, true, false);
            for (var i = 0; i < input.Length; i++) {
                output.Write16(Decode(input.Read8(i)), i * 2);
            }
            frame.AddBuffer(new AudioBuffer(output, OutputFormat));
            RaiseFrame(frame);
            output.Free();
        }

        // G.711 mu-law: all bits are inverted; 3 bits of exponent and 4 of mantissa over a bias of
        // 0x84, and a clear top bit for negative values.
        private static int Decode(int ulaw) {
            ulaw = ~ulaw;
            var magnitude = (((ulaw & 0x0F) << 3) + 0x84) << ((ulaw & 0x70) >> 4);
            return (ulaw & 0x80) != 0 ? 0x84 - magnitude : magnitude - 0x84;
        }
    }
}
