using System;

namespace VALMEBEX.LiveSwitch {

    /// <summary>
    /// A picture's bytes in one format. I420 comes either in one buffer (the Y, U and V planes one
    /// after another) or planar, one buffer a plane; Strides gives the bytes a row of each plane
    /// takes. An RGB form is one buffer of rows.
    /// </summary>
    public class VideoBuffer : MediaBuffer<VideoFormat, VideoBuffer> {

        // Tight rows: I420 chroma planes are half as wide, rounded up.
        public VideoBuffer(int width, int height, DataBuffer dataBuffer, VideoFormat format)
            : this(width, height, new[] { dataBuffer }, format.IsI420 ? new[] { width, (width + 1) / 2, (width + 1) / 2 }
                : format.IsRgb ? new[] { width * format.BytesPerPixel } : new int[0], format) {
        }

        public VideoBuffer(int width, int height, DataBuffer[] dataBuffers, int[] strides, VideoFormat format)
            : base(dataBuffers[0], format) {
            Width = width;
            Height = height;
            DataBuffers = dataBuffers;
            Strides = strides;
        }

        public int Width { get; private set; }

        public int Height { get; private set; }

        public DataBuffer[] DataBuffers { get; private set; }

        public int[] Strides { get; private set; }

        /// <summary>
        /// I420 in one buffer a plane, sharing the bytes of this one; any other buffer as it is.
        /// </summary>
        public VideoBuffer ToPlanar() {
            if (!Format.IsI420 || DataBuffers.Length == 3) {
                return this;
            }
            var data = DataBuffer;
            var ySize = Strides[0] * Height;
            var uSize = Strides[1] * ((Height + 1) / 2);
            var vSize = Strides[2] * ((Height + 1) / 2);
            return new VideoBuffer(Width, Height, new[] {
                new DataBuffer(data.Data, data.Index, ySize, false, null),
                new DataBuffer(data.Data, data.Index + ySize, uSize, false, null),
                new DataBuffer(data.Data, data.Index + ySize + uSize, vSize, false, null)
            }, Strides, Format);
        }

        /// <summary>
        /// This picture in another of I420 and the RGB forms, in new tight buffers (BT.601 studio
        /// range; each U and V sample is the mean of its 2x2 pixels). The same format gives this
        /// buffer back.
        /// </summary>
        public VideoBuffer Convert(VideoFormat format) {
            if (Format.IsEquivalent(format)) {
                return this;
            }
            if (!(Format.IsI420 || Format.IsRgb) || !(format.IsI420 || format.IsRgb)) {
                throw new Exception("Cannot convert " + Format.Name + " video to " + format.Name + ".");
            }
            var rgb = ToPlanar().ReadRgb();
            return format.IsI420 ? I420FromRgb(rgb) : RgbFormFromRgb(rgb, format);
        }

        // Three bytes a pixel, red, green and blue, row after row.
        private byte[] ReadRgb() {
            var rgb = new byte[Width * Height * 3];
            bool i420 = Format.IsI420;
            int bytes = Format.BytesPerPixel, r = Format.OffsetOf('R'), g = Format.OffsetOf('G'), b = Format.OffsetOf('B');
            var i = 0;
            for (var y = 0; y < Height; y++) {
                for (var x = 0; x < Width; x++, i += 3) {
                    if (i420) {
                        var c = 298 * (Sample(0, x, y) - 16);
                        var d = Sample(1, x / 2, y / 2) - 128;
                        var e = Sample(2, x / 2, y / 2) - 128;
                        rgb[i] = Clamp((c + 409 * e + 128) >> 8);
                        rgb[i + 1] = Clamp((c - 100 * d - 208 * e + 128) >> 8);
                        rgb[i + 2] = Clamp((c + 516 * d + 128) >> 8);
                    } else {
                        rgb[i] = (byte)Sample(0, x * bytes + r, y);
                        rgb[i + 1] = (byte)Sample(0, x * bytes + g, y);
                        rgb[i + 2] = (byte)Sample(0, x * bytes + b, y);
                    }
                }
            }
            return rgb;
        }

        private int Sample(int plane, int column, int row) {
            var data = DataBuffers[plane];
            return data.Data[data.Index + row * Strides[plane] + column];
        }

        private VideoBuffer I420FromRgb(byte[] rgb) {
            int width = Width, height = Height, chromaWidth = (width + 1) / 2, chromaHeight = (height + 1) / 2;
            var yPlane = new byte[width * height];
            var uPlane = new byte[chromaWidth * chromaHeight];
            var vPlane = new byte[chromaWidth * chromaHeight];
            for (var i = 0; i < yPlane.Length; i++) {
                yPlane[i] = (byte)(((66 * rgb[i * 3] + 129 * rgb[i * 3 + 1] + 25 * rgb[i * 3 + 2] + 128) >> 8) + 16);
            }
            for (var cy = 0; cy < chromaHeight; cy++) {
                for (var cx = 0; cx < chromaWidth; cx++) {
                    int r = 0, g = 0, b = 0, n = 0;
                    for (var y = cy * 2; y < Math.Min(cy * 2 + 2, height); y++) {
                        for (var x = cx * 2; x < Math.Min(cx * 2 + 2, width); x++, n++) {
                            var i = (y * width + x) * 3;
                            r += rgb[i];
                            g += rgb[i + 1];
                            b += rgb[i + 2];
                        }
                    }
                    r = (r + n / 2) / n;
                    g = (g + n / 2) / n;
                    b = (b + n / 2) / n;
                    uPlane[cy * chromaWidth + cx] = (byte)(((-38 * r - 74 * g + 112 * b + 128) >> 8) + 128);
                    vPlane[cy * chromaWidth + cx] = (byte)(((112 * r - 94 * g - 18 * b + 128) >> 8) + 128);
                }
            }
            return new VideoBuffer(width, height, new[] { DataBuffer.Wrap(yPlane), DataBuffer.Wrap(uPlane), DataBuffer.Wrap(vPlane) },
                new[] { width, chromaWidth, chromaWidth }, VideoFormat.I420);
        }

        private VideoBuffer RgbFormFromRgb(byte[] rgb, VideoFormat format) {
            int bytes = format.BytesPerPixel, r = format.OffsetOf('R'), g = format.OffsetOf('G'), b = format.OffsetOf('B'), a = format.OffsetOf('A');
            var data = new byte[Width * Height * bytes];
            for (int i = 0, o = 0; i < rgb.Length; i += 3, o += bytes) {
                data[o + r] = rgb[i];
                data[o + g] = rgb[i + 1];
                data[o + b] = rgb[i + 2];
                if (a >= 0) {
                    data[o + a] = 255;
                }
            }
            return new VideoBuffer(Width, Height, DataBuffer.Wrap(data), format);
        }

        private static byte Clamp(int value) {
            return (byte)(value < 0 ? 0 : value > 255 ? 255 : value);
        }

        /// <summary>
        /// Size, format name, strides, and each data buffer in Base64.
        /// </summary>
        public string ToJson() {
            return JsonSerializer.SerializeObject(this, (buffer, jsonObject) => {
                jsonObject["width"] = JsonSerializer.SerializeInteger(Width);
                jsonObject["height"] = JsonSerializer.SerializeInteger(Height);
                jsonObject["format"] = JsonSerializer.SerializeString(Format.Name);
                jsonObject["strides"] = JsonSerializer.SerializeIntegerArray(Strides);
                jsonObject["dataBuffers"] = JsonSerializer.SerializeStringArray(Array.ConvertAll(DataBuffers, Base64.EncodeBuffer));
            });
        }
    }
}
