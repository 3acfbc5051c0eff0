/*
 * Wraps one Concentus Opus encoder or decoder. Encode turns a buffer of 16-bit samples into a
 * pooled packet buffer. Decode turns a packet, or a loss with no packet, back into pooled PCM. The
 * constructor decides which side exists, so SetEncoderConfig and Bitrate need an encoder instance
 * and Decode needs a decoder one. Destroy drops both, and after it Encode and Decode return null.
 */
using Concentus.Enums;
using Concentus.Structs;

namespace VALMEBEX.LiveSwitch.Opus
{
    /// <summary>
    /// One Opus encoder or decoder, handed on to the Concentus package. PCM is 16-bit
    /// little-endian, interleaved.
    /// </summary>
    internal class Native {
        private static readonly IDataBufferPool _Pool = DataBufferPool.GetTracer(typeof(Native));

        private OpusEncoder _Encoder;
        private OpusDecoder _Decoder;
        private readonly int _ChannelCount;
        private readonly int _PacketSamples;
        private readonly int _MaxSamples;

        /// <summary>
        /// packetTime (ms) sizes what concealment and FEC recover at once.
        /// </summary>
        public Native(bool isEncoder, int clockRate, int channelCount, double packetTime) {
            _ChannelCount = channelCount;
            // Samples per channel in one packet: 48000 Hz at 20 ms gives 960. Decode asks for this
            // many when it conceals a loss or recovers a packet through FEC.
            _PacketSamples = (int)(clockRate * packetTime / 1000);
            // Samples per channel in 120 ms, which is 5760 at 48000 Hz, so a normal decode has
            // room for any packet up to that length.
            _MaxSamples = clockRate * 120 / 1000;
            if (isEncoder) {
                _Encoder = new OpusEncoder(clockRate, channelCount, OpusApplication.OPUS_APPLICATION_VOIP);
            } else {
                _Decoder = new OpusDecoder(clockRate, channelCount);
            }
        }

        /// <summary>
        /// Bitrate in kbps.
        /// </summary>
        public int Bitrate {
            // Concentus works in bits per second: setting 64 stores 64000, and reading divides by
            // 1000 again.
            get { return _Encoder.Bitrate / 1000; }
            set { _Encoder.Bitrate = value * 1000; }
        }

        public void SetEncoderConfig(NativeEncoderConfig config) {
            // Each integer is cast straight to the matching Concentus enum, so it must hold one of
            // that enum's values.
            _Encoder.Application = (OpusApplication)config.Application;
            _Encoder.ForceChannels = config.ForceChannels;
            _Encoder.MaxBandwidth = (OpusBandwidth)config.MaxBandwidth;
            _Encoder.Bandwidth = (OpusBandwidth)config.Bandwidth;
            // A flag field turns its option on only when it is exactly 1; any other value turns it
            // off.
            _Encoder.UseDTX = config.Dtx == 1;
            _Encoder.Complexity = config.Complexity;
            _Encoder.UseInbandFEC = config.ForwardErrorCorrection == 1;
            _Encoder.PacketLossPercent = config.PacketLossPercent;
            _Encoder.UseVBR = config.IsVbr == 1;
            _Encoder.UseConstrainedVBR = config.UseConstrainedVBR == 1;
            _Encoder.SignalType = (OpusSignal)config.Signal;
            _Encoder.ExpertFrameDuration = (OpusFramesize)config.ExpertFrameDuration;
            _Encoder.PredictionDisabled = config.IsPredictionDisabled == 1;
        }

        /// <summary>
        /// Encodes one frame of PCM (2.5 to 60 ms) into a pooled buffer; null once destroyed.
        /// </summary>
        public DataBuffer Encode(DataBuffer pcm) {
            // The field is read once, so the null check and the encode use the same reference even
            // if Destroy clears the field in between.
            var encoder = _Encoder;
            if (encoder == null) {
                return null;
            }
            var samples = ToSamples(pcm);
            var packet = new byte[1275];
            // The frame size is counted per channel: 1920 interleaved stereo samples give 960.
            var length = encoder.Encode(samples, 0, samples.Length / _ChannelCount, packet, 0, packet.Length);
            var encoded = _Pool.Take(length);
            // Only the first length bytes go into the pooled buffer; the scratch array is used
            // whole only when the packet fills it.
            encoded.WriteBytes(packet.Length == length ? packet : Copy(packet, length), 0);
            return encoded;
        }

        /// <summary>
        /// Decodes a packet; a null packet conceals one lost packet, and fec recovers the packet
        /// before this one from its redundant copy. Null when nothing is decoded.
        /// </summary>
        public AudioBuffer Decode(AudioBuffer encodedFrame, AudioFormat outputFormat, bool fec) {
            var decoder = _Decoder;
            if (decoder == null) {
                return null;
            }
            var data = encodedFrame == null ? null : encodedFrame.DataBuffer.ToArray();
            // With no packet, or with fec, exactly one packet's worth of samples is requested;
            // otherwise the buffer is sized for the longest packet.
            var frameSize = encodedFrame == null || fec ? _PacketSamples : _MaxSamples;
            var samples = new short[frameSize * _ChannelCount];
            int decoded;
            try {
                decoded = decoder.Decode(data, 0, data == null ? 0 : data.Length, samples, 0, frameSize, fec);
            } catch (Concentus.OpusException) {
                return null;
            }
            if (decoded <= 0) {
                return null;
            }
            // Two bytes per sample on each channel: 960 decoded stereo samples make 3840 bytes.
            var pcm = _Pool.Take(decoded * _ChannelCount * 2, true, false);
            for (var i = 0; i < decoded * _ChannelCount; i++) {
                pcm.Write16(samples[i], i * 2);
            }
            return new AudioBuffer(pcm, outputFormat);
        }

        public void Destroy() {
            _Encoder = null;
            _Decoder = null;
        }

        private static short[] ToSamples(DataBuffer pcm) {
            // An odd trailing byte is dropped by the integer division.
            var samples = new short[pcm.Length / 2];
            for (var i = 0; i < samples.Length; i++) {
                samples[i] = (short)pcm.Read16(i * 2);
            }
            return samples;
        }

        private static byte[] Copy(byte[] data, int length) {
            var copy = new byte[length];
            System.Buffer.BlockCopy(data, 0, copy, 0, length);
            return copy;
        }
    }
}
