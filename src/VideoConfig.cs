using System;

namespace VALMEBEX.LiveSwitch
{
    /// <summary>
    /// Represents a video configuration.
    /// </summary>
    public class VideoConfig : MediaConfig<VideoConfig>
    {
        /// <summary>
        /// Backing field for Size. The setter rejects null, so once a constructor finishes, Width
        /// and Height can read it without a null check.
        /// </summary>
        private Size _Size;

        /// <summary>
        /// The size of the video.
        /// </summary>
        public Size Size
        {
            get
            {
                return _Size;
            }
            set
            {
                if (value == null)
                {
                    // Fails here, before any field changes, so a rejected value leaves the
                    // previous size in place.
                    throw new Exception("Size cannot be null.");
                }
                _Size = value;
            }
        }

        /// <summary>
        /// The width of the video in px.
        /// </summary>
        public int Width
        {
            get { return Size.Width; }
        }

        /// <summary>
        /// The height of the video in px.
        /// </summary>
        public int Height
        {
            get { return Size.Height; }
        }

        private double _FrameRate;

        /// <summary>
        /// The frame-rate in FPS.
        /// </summary>
        public double FrameRate
        {
            get
            {
                return _FrameRate;
            }
            set
            {
                // Zero is rejected as well as negatives, because FrameDuration divides by this
                // value.
                if (value <= 0)
                {
                    throw new Exception("Frame-rate must be greater than 0.");
                }
                _FrameRate = value;
            }
        }

        /// <summary>
        /// Create a video configuration.
        /// </summary>
        /// <param name="width"></param>
        /// <param name="height"></param>
        /// <param name="frameRate"></param>
        public VideoConfig(int width, int height, double frameRate)
            : this(new Size(width, height), frameRate)
        {
        }

        /// <summary>
        /// Create a video configuration.
        /// </summary>
        /// <param name="width"></param>
        /// <param name="height"></param>
        /// <param name="frameRate"></param>
        /// <param name="clockRate"></param>
        public VideoConfig(int width, int height, double frameRate, int clockRate)
            : this(new Size(width, height), frameRate, clockRate)
        {
        }

        /// <summary>
        /// Create a video configuration.
        /// </summary>
        /// <param name="size"></param>
        /// <param name="frameRate"></param>
        public VideoConfig(Size size, double frameRate)
            : this(size, frameRate, 90000)
        {
        }

        /// <summary>
        /// Create a video configuration.
        /// </summary>
        /// <param name="size"></param>
        /// <param name="frameRate"></param>
        /// <param name="clockRate"></param>
        public VideoConfig(Size size, double frameRate, int clockRate)
            : base(clockRate)
        {
            // The base constructor has already taken the clock rate. A null size throws here,
            // before the frame rate is checked.
            Size = size;
            FrameRate = frameRate;
        }

        public override string ToString()
        {
            return string.Format("Clock Rate: {0}, Width: {1}, Height: {2}, Frame Rate: {3}", ClockRate.ToString(), Width.ToString(), Height.ToString(), FrameRate.ToString());
        }

        /// <summary>
        /// Check whether a given video configuration is equivalent to this video configuration. Equivalence represents whether a session could be created with one in place of the other irrespective of specific properties, such as clock-rate.
        /// </summary>
        /// <param name="config"></param>
        /// <returns></returns>
        public override bool IsEquivalent(VideoConfig config)
        {
            if (!base.IsEquivalent(config))
            {
                return false;
            }
            // Frame rates are compared as exact doubles, so 29.97 and 30 are not equivalent. Clock
            // rate is not compared here.
            return Width == config.Width && Height == config.Height && FrameRate == config.FrameRate;
        }

        /// <summary>
        /// The amount of time between video frames.
        /// </summary>
        public double FrameDuration
        {
            get
            {
                double frameRate = FrameRate;
                if (frameRate <= 0)
                {
                    // The setter never stores a value of zero or below, so this -1 is only a
                    // guard. Callers that get -1 should treat it as "no duration", not as a real
                    // time.
                    return -1;
                }
                else
                {
                    // Milliseconds per frame. For example, 30 FPS gives 1000 / 30 ≈ 33.33 ms, and
                    // 25 FPS gives 40 ms.
                    return 1000 / frameRate;
                }
            }
        }
    }
}
