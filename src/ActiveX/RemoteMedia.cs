/*
 * Concrete remote media that renders into a PictureBoxControl and supplies the factories its base
 * class calls. It provides Opus, PCMA and PCMU audio decoders, a VP8 video decoder, an image
 * converter and an audio Sink built from the configuration. The H.264 and VP9 decoder factories
 * and both recorder factories return null. AttachView joins this media's renderer to a
 * PluginVideoView.
 */
using VALMEBEX.LiveSwitch.Yuv;
using System.Security.Authentication;
using System.Windows.Forms;
using VALMEBEX.LiveSwitch.WinForms;
using VALMEBEX.LiveSwitch.NAudio;
using VALMEBEX.LiveSwitch.Pcmu;
using VALMEBEX.LiveSwitch.Pcma;
using VALMEBEX.LiveSwitch.Vp8;
using VALMEBEX.LiveSwitch.Opus;

namespace VALMEBEX.LiveSwitch.ActiveX
{
    public class RemoteMedia : RtcRemoteMedia<PictureBoxControl>
    {
        private PluginVideoView _view;

        public RemoteMedia(bool disableAudio, bool disableVideo, AecContext aecContext)
            : base(disableAudio, disableVideo, aecContext)
        {
            Initialize();
        }

        public void AttachView(PluginVideoView view)
        {
            _view = view;
            _view.BackColor = System.Drawing.Color.Black;

            // The cast holds because CreateViewSink always returns a PictureBoxSink.
            var rendererSink = (PictureBoxSink)ViewSink;
            // Assigning Sink also moves the view's resize subscription onto this sink's picture
            // box.
            _view.Sink = rendererSink;
            var pictureBoxControl = rendererSink.View;
            pictureBoxControl.Location = new System.Drawing.Point(0, 0);
            pictureBoxControl.Width = _view.Width;
            pictureBoxControl.Height = _view.Height;
            // The picture box is placed at the origin at the view's current size and anchored on
            // all four edges, so it grows and shrinks with the view.
            pictureBoxControl.Anchor = (AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);
            _view.Controls.Add(pictureBoxControl);
        }

        protected override AudioSink CreateAudioRecorder(AudioFormat inputFormat)
        {
            return null;
        }

        protected override AudioSink CreateAudioSink(AudioConfig config)
        {
            return new Sink(config);
        }

        protected override AudioDecoder CreatePcmaDecoder(AudioConfig config)
        {
            return new VALMEBEX.LiveSwitch.Pcma.Decoder(config);
        }

        protected override AudioDecoder CreatePcmuDecoder(AudioConfig config)
        {
            return new VALMEBEX.LiveSwitch.Pcmu.Decoder(config);
        }

        protected override VideoDecoder CreateH264Decoder()
        {
            return null;
        }

        protected override VideoPipe CreateImageConverter(VideoFormat outputFormat)
        {
            return new ImageConverter(outputFormat);
        }

        protected override AudioDecoder CreateOpusDecoder(AudioConfig config)
        {
            return new VALMEBEX.LiveSwitch.Opus.Decoder(config);
        }

        protected override VideoSink CreateVideoRecorder(VideoFormat inputFormat)
        {
            return null;
        }

        protected override ViewSink<PictureBoxControl> CreateViewSink()
        {
            var viewSink = new PictureBoxSink();
            // New sinks start at Contain, the same default PluginVideoView reports when it has no
            // sink.
            viewSink.ViewScale = LayoutScale.Contain;
            return viewSink;
        }

        protected override VideoDecoder CreateVp8Decoder()
        {
            return new VALMEBEX.LiveSwitch.Vp8.Decoder();
        }

        protected override VideoDecoder CreateVp9Decoder()
        {
            return null;
        }
    }
}
