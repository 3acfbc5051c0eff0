/*
 * Wraps one libvpx codec context, and the methods that reach libvpx all hold one lock, so native
 * calls never overlap. An encoder owns three unmanaged blocks: the context, the configuration
 * block it was started with, and an I420 image that each picture is copied into. StartEncoder
 * creates these blocks together and Free releases them together. The managed NativeEncoderConfig
 * outlives restarts: each start writes it over libvpx's defaults, followed by the bitrate and the
 * frame size. A decoder creates only its context, on the first frame, and uses NeedsKeyFrame to
 * drop frames until one it can start from arrives.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace VALMEBEX.LiveSwitch.Vpx {
    /// <summary>
    /// One libvpx encoder or decoder (libvpx.so.7). The encoder starts at the first frame, with
    /// that frame's size, and starts again when the size changes. The structures libvpx shares
    /// are read and written at their offsets, which are the same on every 64-bit Linux.
    /// </summary>
    internal class Native {
        private const string Library = "libvpx.so.7";
        /// <summary>
        /// Passed to the init calls, which compare it with the library's own ABI version and fail
        /// on a mismatch.
        /// </summary>
        private const int EncoderAbiVersion = 25;
        private const int DecoderAbiVersion = 12;
        /// <summary>
        /// Sizes of the unmanaged blocks allocated for the configuration and the context; libvpx
        /// writes into them, so each must be at least its structure's size.
        /// </summary>
        private const int EncoderConfigSize = 504;
        private const int ContextSize = 56;
        private const int ImageFormatI420 = 258;
        private const int ControlCpuUsed = 13;

        /// <summary>
        /// Encoded and decoded frames are taken from this pool, so callers receive pooled
        /// DataBuffers.
        /// </summary>
        private static readonly IDataBufferPool _Pool = DataBufferPool.GetTracer(typeof(Native));

        private readonly bool _IsEncoder;
        /// <summary>
        /// These three handles are zero whenever no codec is running, and Free always returns them
        /// to zero.
        /// </summary>
        private IntPtr _Context;
        private IntPtr _Config;
        private IntPtr _Image;
        /// <summary>
        /// The last configuration libvpx accepted, written at every encoder start; a new
        /// NativeEncoderConfig's values are used until SetEncoderConfig succeeds.
        /// </summary>
        private NativeEncoderConfig _EncoderConfig = new NativeEncoderConfig();
        /// <summary>
        /// Kept apart from the configuration, so WriteConfig always writes this value, and a
        /// bitrate set before the first frame survives the start.
        /// </summary>
        private int _Bitrate;
        /// <summary>
        /// The size the running encoder was started with; a frame of any other size restarts it.
        /// </summary>
        private int _Width;
        private int _Height;
        /// <summary>
        /// Starts at -1 so the first timestamp is at least 0.
        /// </summary>
        private long _LastPts = -1;
        private readonly Stopwatch _Clock = Stopwatch.StartNew();
        private readonly object _Lock = new object();
        /// <summary>
        /// Once set, Encode and Decode return null and never create a codec again.
        /// </summary>
        private bool _Destroyed;

        public Native(bool isEncoder) {
            _IsEncoder = isEncoder;
            // A decoder cannot decode before a key frame, so it starts out needing one; the
            // encoder path never reads this flag.
            NeedsKeyFrame = !isEncoder;
        }

        public Codec Codec { get; set; }

        public bool ForceKeyFrame { get; set; }

        /// <summary>
        /// Set until the decoder has decoded a key frame, and again after a frame it could not
        /// decode; frames before the next key frame are dropped.
        /// </summary>
        public bool NeedsKeyFrame { get; set; }

        /// <summary>
        /// Target bitrate in kbps.
        /// </summary>
        public int Bitrate {
            get { return _Bitrate; }
            set {
                lock (_Lock) {
                    _Bitrate = value;
                    // With no encoder running, the value is only kept, and StartEncoder later
                    // writes it through WriteConfig. A running encoder gets it at offset 112, the
                    // bitrate slot WriteConfig also fills, and takes it at once.
                    if (_Context != IntPtr.Zero) {
                        Marshal.WriteInt32(_Config, 112, value);
                        vpx_codec_enc_config_set(_Context, _Config);
                    }
                }
            }
        }

        /// <summary>
        /// Keeps the configuration for the encoder when libvpx accepts it: a running encoder takes
        /// it at once; before the first frame, a 16x16 encoder is started with it to ask. Returns
        /// libvpx's status, 0 when accepted.
        /// </summary>
        public int SetEncoderConfig(NativeEncoderConfig config) {
            lock (_Lock) {
                int result;
                // No encoder exists yet, so a throwaway 16x16 encoder tests the configuration.
                // Free then removes it, along with the config block StartEncoder leaves even on
                // failure, so the first frame still starts the encoder at its own size.
                if (_Context == IntPtr.Zero) {
                    result = StartEncoder(config, 16, 16);
                    Free();
                } else {
                    // The config block is overwritten first because libvpx reads it from there. On
                    // rejection the accepted configuration is written back, so the block keeps
                    // matching the running encoder.
                    WriteConfig(config);
                    result = vpx_codec_enc_config_set(_Context, _Config);
                    if (result == 0) {
                        // The CPU setting is a control, not one of the fields WriteConfig writes,
                        // so it is applied separately.
                        vpx_codec_control_(_Context, ControlCpuUsed, config.Cpu);
                    } else {
                        WriteConfig(_EncoderConfig);
                    }
                }
                // Only a configuration libvpx accepted replaces the one that later starts use.
                if (result == 0) {
                    _EncoderConfig = config.DeepCopy();
                }
                return result;
            }
        }

        /// <summary>
        /// Encodes a planar I420 picture; null when libvpx gives no frame for it.
        /// </summary>
        public VideoBuffer Encode(VideoBuffer buffer, VideoFormat outputFormat) {
            lock (_Lock) {
                return _Destroyed ? null : DoEncode(buffer, outputFormat);
            }
        }

        private VideoBuffer DoEncode(VideoBuffer buffer, VideoFormat outputFormat) {
            // The encoder starts on the first frame and restarts on any size change, for example
            // 640x480 followed by 1280x720. The old context, image and config block are freed, and
            // a new encoder is built from the kept configuration at the new size.
            if (_Context == IntPtr.Zero || buffer.Width != _Width || buffer.Height != _Height) {
                Free();
                if (StartEncoder(_EncoderConfig, buffer.Width, buffer.Height) != 0) {
                    throw new Exception("Could not start the " + Codec + " encoder for " + buffer.Width + "x" + buffer.Height + ".");
                }
            }
            // Each plane is copied row by row because the source stride and the image's stride can
            // differ. Chroma planes take half the rows and columns, rounded up, so a 641x481
            // picture copies 321 bytes in each of 241 chroma rows. The buffer must be planar, with
            // one data buffer each for Y, U and V.
            for (var plane = 0; plane < 3; plane++) {
                var rows = plane == 0 ? buffer.Height : (buffer.Height + 1) / 2;
                var width = plane == 0 ? buffer.Width : (buffer.Width + 1) / 2;
                var target = Marshal.ReadIntPtr(_Image, 48 + 8 * plane);
                var targetStride = Marshal.ReadInt32(_Image, 80 + 4 * plane);
                var source = buffer.DataBuffers[plane];
                for (var row = 0; row < rows; row++) {
                    Marshal.Copy(source.Data, source.Index + row * buffer.Strides[plane], target + row * targetStride, width);
                }
            }
            // Timestamps are milliseconds since construction times 90, and they always move
            // forward: two frames at 10 ms get 900 and 901.
            var pts = Math.Max(_LastPts + 1, _Clock.ElapsedMilliseconds * 90);
            _LastPts = pts;
            // A requested key frame is passed as libvpx's force-key-frame flag, and the request is
            // cleared whether or not encoding succeeds.
            var flags = ForceKeyFrame ? 1L : 0L;
            ForceKeyFrame = false;
            // A failed encode gives null, and the encoder is kept for the next frame.
            if (vpx_codec_encode(_Context, _Image, pts, 3000, flags, 1) != 0) {
                return null;
            }
            DataBuffer encoded = null;
            var iterator = IntPtr.Zero;
            IntPtr packet;
            // The iterator must start at zero, and the loop drains every packet. Only the first
            // packet of kind 0, libvpx's compressed frame, is copied, with its data pointer and
            // size read at fixed offsets.
            while ((packet = vpx_codec_get_cx_data(_Context, ref iterator)) != IntPtr.Zero) {
                if (Marshal.ReadInt32(packet, 0) == 0 && encoded == null) {
                    var size = (int)Marshal.ReadInt64(packet, 16);
                    encoded = _Pool.Take(size);
                    Marshal.Copy(Marshal.ReadIntPtr(packet, 8), encoded.Data, encoded.Index, size);
                }
            }
            return encoded == null ? null : new VideoBuffer(buffer.Width, buffer.Height, encoded, outputFormat);
        }

        /// <summary>
        /// Decodes one compressed frame into a tight I420 picture; null when there is no picture.
        /// </summary>
        public VideoBuffer Decode(VideoBuffer buffer, VideoFormat outputFormat) {
            lock (_Lock) {
                return _Destroyed ? null : DoDecode(buffer, outputFormat);
            }
        }

        private VideoBuffer DoDecode(VideoBuffer buffer, VideoFormat outputFormat) {
            // The decoder context is created on the first frame; if init fails it is freed, so the
            // next frame tries again.
            if (_Context == IntPtr.Zero) {
                _Context = Marshal.AllocHGlobal(ContextSize);
                if (vpx_codec_dec_init_ver(_Context, Interface(), IntPtr.Zero, 0, DecoderAbiVersion) != 0) {
                    Marshal.FreeHGlobal(_Context);
                    _Context = IntPtr.Zero;
                    throw new Exception("Could not start the " + Codec + " decoder.");
                }
            }
            // libvpx takes a managed array here, so the payload is copied out of its buffer.
            var data = buffer.DataBuffer.ToArray();
            // While a key frame is needed, a frame is dropped without decoding when libvpx cannot
            // read it or when it is not a key frame. The first int gives the structure's size, 16
            // bytes for four ints, and the last stays 0 unless libvpx marks the frame as a key
            // frame.
            if (NeedsKeyFrame) {
                var info = new int[] { 16, 0, 0, 0 };
                if (vpx_codec_peek_stream_info(Interface(), data, (uint)data.Length, info) != 0 || info[3] == 0) {
                    return null;
                }
            }
            // A frame that fails to decode makes the decoder wait for the next key frame again.
            if (vpx_codec_decode(_Context, data, (uint)data.Length, IntPtr.Zero, 0) != 0) {
                NeedsKeyFrame = true;
                return null;
            }
            NeedsKeyFrame = false;
            var iterator = IntPtr.Zero;
            // Only the first picture the frame yields is returned.
            var image = vpx_codec_get_frame(_Context, ref iterator);
            if (image == IntPtr.Zero) {
                return null;
            }
            // The output is tight, so a 640x480 picture needs 307200 + 2 x 320 x 240 = 460800
            // bytes.
            int width = Marshal.ReadInt32(image, 24), height = Marshal.ReadInt32(image, 28);
            int chromaWidth = (width + 1) / 2, chromaHeight = (height + 1) / 2;
            var output = _Pool.Take(width * height + 2 * chromaWidth * chromaHeight);
            var offset = output.Index;
            // The offset runs on across planes, so Y, U and V lie one after another in a single
            // buffer, the layout the four-argument VideoBuffer constructor gives tight strides
            // for.
            for (var plane = 0; plane < 3; plane++) {
                var rows = plane == 0 ? height : chromaHeight;
                var rowLength = plane == 0 ? width : chromaWidth;
                var source = Marshal.ReadIntPtr(image, 48 + 8 * plane);
                var stride = Marshal.ReadInt32(image, 80 + 4 * plane);
                for (var row = 0; row < rows; row++, offset += rowLength) {
                    Marshal.Copy(source + row * stride, output.Data, offset, rowLength);
                }
            }
            return new VideoBuffer(width, height, output, outputFormat);
        }

        /// <summary>
        /// Frees the native codec; frames after it give null.
        /// </summary>
        public void Destroy() {
            lock (_Lock) {
                // Set before Free, so a frame waiting on the lock sees it and gets null.
                _Destroyed = true;
                Free();
            }
        }

        private void Free() {
            // Each handle is released only if set and is then zeroed, so Free can run twice. The
            // context is destroyed by libvpx before its block is freed, and the image goes back
            // through vpx_img_free because vpx_img_alloc made it.
            if (_Context != IntPtr.Zero) {
                vpx_codec_destroy(_Context);
                Marshal.FreeHGlobal(_Context);
                _Context = IntPtr.Zero;
            }
            if (_Image != IntPtr.Zero) {
                vpx_img_free(_Image);
                _Image = IntPtr.Zero;
            }
            if (_Config != IntPtr.Zero) {
                Marshal.FreeHGlobal(_Config);
                _Config = IntPtr.Zero;
            }
        }

        private IntPtr Interface() {
            // Any codec other than VP9 gets a VP8 interface; whether it is the encoder or decoder
            // interface follows the constructor's flag.
            if (Codec == Codec.Vp9) {
                return _IsEncoder ? vpx_codec_vp9_cx() : vpx_codec_vp9_dx();
            }
            return _IsEncoder ? vpx_codec_vp8_cx() : vpx_codec_vp8_dx();
        }

        // Returns libvpx's status; the encoder runs only when it is 0.
        private int StartEncoder(NativeEncoderConfig config, int width, int height) {
            // Both callers run Free first, since this overwrites the handles. libvpx's defaults
            // fill the whole block, so fields WriteConfig leaves alone keep their defaults, and
            // the size is written last so it wins.
            _Config = Marshal.AllocHGlobal(EncoderConfigSize);
            vpx_codec_enc_config_default(Interface(), _Config, 0);
            WriteConfig(config);
            Marshal.WriteInt32(_Config, 12, width);
            Marshal.WriteInt32(_Config, 16, height);
            _Context = Marshal.AllocHGlobal(ContextSize);
            var result = vpx_codec_enc_init_ver(_Context, Interface(), _Config, 0, EncoderAbiVersion);
            // On failure only the context is freed; _Width and _Height keep their old values, and
            // the config block waits for Free.
            if (result != 0) {
                Marshal.FreeHGlobal(_Context);
                _Context = IntPtr.Zero;
                return result;
            }
            vpx_codec_control_(_Context, ControlCpuUsed, config.Cpu);
            // The image each frame is copied into, allocated at this size with an alignment of 1.
            _Image = vpx_img_alloc(IntPtr.Zero, ImageFormatI420, (uint)width, (uint)height, 1);
            _Width = width;
            _Height = height;
            return 0;
        }

        // Offsets of the vpx_codec_enc_cfg_t fields (vpx_encoder.h, encoder ABI 25).
        private void WriteConfig(NativeEncoderConfig c) {
            // Offsets and values pair up index by index, 31 of each. Index 16 writes the bitrate
            // kept by the Bitrate property, not a field of c.
            int[] offsets = { 0, 4, 8, 20, 24, 28, 32, 36, 44, 48, 52, 56, 60, 64, 68, 72, 112, 116, 120, 124, 128, 132, 136, 140, 160, 164, 168, 172, 216, 260, 376 };
            int[] values = { c.Usage, c.Threads, c.Profile, c.BitDepth, c.InputBitDepth, c.TimebaseNumerator, c.TimebaseDenominator, c.ErrorResilient,
                c.LagInFrames, c.DropFrameThreshold, c.ResizeAllowed, c.ScaledWidth, c.ScaledHeight, c.ResizeUpThreshold, c.ResizeDownThreshold,
                c.EndUsage, _Bitrate, c.MinQuantizer, c.MaxQuantizer, c.UndershootPercentage, c.OvershootPercentage, c.BufferSize,
                c.BufferInitialSize, c.BufferOptimalSize, c.KeyframeMode, c.KeyframeMinDistance, c.KeyframeMaxDistance, c.SpatialLayers,
                c.TemporalLayers, c.TemporalPeriodicity, c.TemporalLayerMode };
            for (var i = 0; i < offsets.Length; i++) {
                Marshal.WriteInt32(_Config, offsets[i], values[i]);
            }
            // Each array must hold at least the count copied, or Marshal.Copy throws.
            Marshal.Copy(c.SpatialEnableAutoAltRef, 0, _Config + 176, 5);
            Marshal.Copy(c.SpatialTargetBitrate, 0, _Config + 196, 5);
            Marshal.Copy(c.TemporalTargetBitrate, 0, _Config + 220, 5);
            Marshal.Copy(c.TemporalRateDecimator, 0, _Config + 240, 5);
            Marshal.Copy(c.TemporalPattern, 0, _Config + 264, 16);
            Marshal.Copy(c.LayerTargetBitrate, 0, _Config + 328, 12);
        }

        /// <summary>
        /// Each entry point is bound by name from libvpx on its first call, so a missing library
        /// throws then, not at construction.
        /// </summary>
        [DllImport(Library)] private static extern IntPtr vpx_codec_vp8_cx();
        [DllImport(Library)] private static extern IntPtr vpx_codec_vp9_cx();
        [DllImport(Library)] private static extern IntPtr vpx_codec_vp8_dx();
        [DllImport(Library)] private static extern IntPtr vpx_codec_vp9_dx();
        [DllImport(Library)] private static extern int vpx_codec_enc_config_default(IntPtr iface, IntPtr cfg, uint usage);
        [DllImport(Library)] private static extern int vpx_codec_enc_init_ver(IntPtr ctx, IntPtr iface, IntPtr cfg, long flags, int version);
        [DllImport(Library)] private static extern int vpx_codec_enc_config_set(IntPtr ctx, IntPtr cfg);
        [DllImport(Library)] private static extern int vpx_codec_control_(IntPtr ctx, int id, int value);
        [DllImport(Library)] private static extern int vpx_codec_encode(IntPtr ctx, IntPtr img, long pts, ulong duration, long flags, ulong deadline);
        [DllImport(Library)] private static extern IntPtr vpx_codec_get_cx_data(IntPtr ctx, ref IntPtr iterator);
        [DllImport(Library)] private static extern int vpx_codec_dec_init_ver(IntPtr ctx, IntPtr iface, IntPtr cfg, long flags, int version);
        [DllImport(Library)] private static extern int vpx_codec_peek_stream_info(IntPtr iface, byte[] data, uint size, int[] info);
        [DllImport(Library)] private static extern int vpx_codec_decode(IntPtr ctx, byte[] data, uint size, IntPtr userPriv, long deadline);
        [DllImport(Library)] private static extern IntPtr vpx_codec_get_frame(IntPtr ctx, ref IntPtr iterator);
        [DllImport(Library)] private static extern int vpx_codec_destroy(IntPtr ctx);
        [DllImport(Library)] private static extern IntPtr vpx_img_alloc(IntPtr img, int format, uint width, uint height, uint align);
        [DllImport(Library)] private static extern void vpx_img_free(IntPtr img);
    }
}
