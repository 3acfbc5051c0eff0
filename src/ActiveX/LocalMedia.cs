/*
 * Builds the plug-in's local media through the library's factory overrides. LocalMedia supplies
 * audio capture, Opus and VP8 encoders, the image converter and a Matroska audio recorder, and its
 * two subclasses add a camera or screen video source and a preview sink. Each subclass constructor
 * calls Initialize once the base constructor has run. AttachView places the preview control inside
 * a page view.
 */
using VALMEBEX.LiveSwitch.AForge;
using VALMEBEX.LiveSwitch.Matroska;
using VALMEBEX.LiveSwitch.NAudio;
using VALMEBEX.LiveSwitch.Opus;
using VALMEBEX.LiveSwitch.WinForms;
using VALMEBEX.LiveSwitch.Vp8;
using VALMEBEX.LiveSwitch.Yuv;
using System;
using System.Text;
using System.Drawing;
using AudioSource = VALMEBEX.LiveSwitch.AudioSource;

namespace VALMEBEX.LiveSwitch.ActiveX {
	public class LocalCameraMedia : LocalMedia {
		private VideoConfig _CameraConfig = new VideoConfig(640, 480, 30);

		public LocalCameraMedia(bool disableAudio, bool disableVideo, ActiveX.AecContext aecContext) : base(disableAudio, disableVideo, aecContext) {
			Initialize();
		}

		protected override VideoSource CreateVideoSource() {
			return new VALMEBEX.LiveSwitch.AForge.CameraSource(_CameraConfig);
		}

		protected override ViewSink<PictureBoxControl> CreateViewSink() {
			// Only the camera preview is mirrored.
			return new PictureBoxSink() { ViewScale = LayoutScale.Contain, ViewMirror = true };
		}
	}

	public class LocalScreenMedia : LocalMedia {

		public LocalScreenMedia(bool disableAudio, bool disableVideo, ActiveX.AecContext aecContext) : base(disableAudio, disableVideo, aecContext) {
			Initialize();
		}

		protected override VideoSource CreateVideoSource() {
			return new VALMEBEX.LiveSwitch.WinForms.ScreenSource(3);
		}

		protected override ViewSink<PictureBoxControl> CreateViewSink() {
			return new PictureBoxSink() { ViewScale = LayoutScale.Contain };
		}
	}

    public abstract class LocalMedia : RtcLocalMedia<PictureBoxControl> {
		private PluginVideoView _view;

        public LocalMedia(bool disableAudio, bool disableVideo, ActiveX.AecContext aecContext) : base(disableAudio, disableVideo, aecContext) {
        }

		public void AttachView(PluginVideoView view) {
			_view = view;
			_view.BackColor = Color.Black;
			// Both subclasses return a PictureBoxSink from CreateViewSink, so this cast holds.
			var viewSink = (PictureBoxSink)this.ViewSink;
			_view.Sink = viewSink;

			var pictureBoxControl = viewSink.View;
			// The control sits at the origin, is sized to the view and is anchored on all sides,
			// so it follows the view's size.
			pictureBoxControl.Location = new Point(0, 0);
			pictureBoxControl.Width = _view.Width;
			pictureBoxControl.Height = _view.Height;
			pictureBoxControl.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;

			_view.Controls.Add(pictureBoxControl);
		}

        protected override VALMEBEX.LiveSwitch.AudioSink CreateAudioRecorder(AudioFormat inputFormat) {
            // For Id "a1" and format name "OPUS" the file is a1-local-audio-opus.mkv.
            return new VALMEBEX.LiveSwitch.Matroska.AudioSink(Id + "-local-audio-" + inputFormat.Name.ToLower() + ".mkv");
        }

        protected override AudioSource CreateAudioSource(AudioConfig config) {
            // Dmo voice capture is used when it is supported, with echo cancellation on unless
            // AecDisabled is set. Otherwise NAudio captures with the given config only when AEC is
            // off, and with the AudioConfig(16000, 1) that AecContext gives its fallback processor
            // when AEC is on.
            if (VALMEBEX.LiveSwitch.Dmo.VoiceCaptureSource.IsSupported()) {
                return new VALMEBEX.LiveSwitch.Dmo.VoiceCaptureSource(!AecDisabled);
            } else {
                if (AecDisabled) {
                    return new VALMEBEX.LiveSwitch.NAudio.Source(config);
                } else {
                    return new VALMEBEX.LiveSwitch.NAudio.Source(new AudioConfig(16000, 1));
                }
            }
        }

        protected override VideoEncoder CreateH264Encoder() {
            // This class supplies no H.264 or VP9 encoder and no video recorder; those factories
            // return null.
            return null;
        }

        protected override VideoPipe CreateImageConverter(VideoFormat outputFormat) {
            return new VALMEBEX.LiveSwitch.Yuv.ImageConverter(outputFormat);
        }

        protected override AudioEncoder CreateOpusEncoder(AudioConfig config) {
            return new VALMEBEX.LiveSwitch.Opus.Encoder(config);
        }

        protected override VideoSink CreateVideoRecorder(VideoFormat inputFormat) {
            return null;
        }

        protected override VideoEncoder CreateVp8Encoder() {
            return new VALMEBEX.LiveSwitch.Vp8.Encoder();
        }

        protected override VideoEncoder CreateVp9Encoder() {
            return null;
        }
    }
}
