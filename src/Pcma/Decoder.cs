namespace VALMEBEX.LiveSwitch.Pcma {

    /// <summary>
    /// Decodes G.711 A-law to 16-bit PCM.
    /// </summary>
    public class Decoder : AudioDecoder {

        private static readonly IDataBufferPool _Pool = DataBufferPool.GetTracer(typeof(Decoder));

        public Decoder(AudioConfig config) : base(new AudioFormat("PCMA", config), new Pcm.Format(config)) {
        }

        public override string Label {
            get { return "PCMA Decoder"; }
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

        // G.711 A-law: the even bits are inverted; 3 bits of segment, 4 of mantissa, and a set top
        // bit for positive values.
        private static int Decode(int alaw) {
            alaw ^= 0x55;
            var magnitude = (alaw & 0x0F) << 4;
            var segment = (alaw & 0x70) >> 4;
            if (segment == 0) {
                magnitude += 8;
            } else {
                magnitude = (magnitude + 0x108) << (segment - 1);
            }
            return (alaw & 0x80) != 0 ? magnitude : -magnitude;
        }
    }
}
