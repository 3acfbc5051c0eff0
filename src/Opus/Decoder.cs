/*
 * Turns each incoming encoded buffer into one or more PCM buffers, first filling any gap recorded
 * in MissingDuration with audio that forward error correction recovers from the current packet,
 * then with concealment buffers, and last with the normal decode of the packet itself. The native
 * decoder is created only when the first non-null buffer arrives, using a packet time taken from
 * the remote SDP ptime, else from the first frame's duration, else 20. DoProcessFrame raises one
 * frame per decoded buffer and then frees every buffer. DoDestroy releases the native decoder.
 */
using VALMEBEX.LiveSwitch.Sdp;
using VALMEBEX.LiveSwitch.Sdp.Rtp;
using System.Collections.Generic;

namespace VALMEBEX.LiveSwitch.Opus
{
    /// <summary>
    /// Decodes Opus frames from a RTP payload.
    /// </summary>
    public class Decoder : AudioDecoder {

        /// <summary>
        /// Created in Decode on the first non-null buffer and set back to null in DoDestroy, so a
        /// frame arriving after destroy would create a fresh native decoder.
        /// </summary>
        private Native _Decoder;
        /// <summary>
        /// Reused on every call and cleared at the start of each decode, so the returned list is
        /// only valid until the next Decode call.
        /// </summary>
        private List<AudioBuffer> _DecodedBuffers;

        /// <summary>
        /// Gets the label.
        /// </summary>
        /// <value>The label.</value>
        public override string Label {
            get { return "Opus Decoder"; }
        }

        /// <summary>
        /// Initializes an instance of an Opus decoder.
        /// </summary>
        public Decoder()
            : this(new Format().Config) {}

        /// <summary>
        /// -1 marks the value as unset; it is read only when the native decoder is created, so a
        /// later SDP update does not change an existing decoder.
        /// </summary>
        private double _PacketTime = -1;

        /// <summary>
        /// Initializes an instance of an Opus decoder.
        /// </summary>
        /// <param name="config">Audio configuration to use.</param>
        public Decoder(AudioConfig config)
            : base(new Format(config), new Pcm.Format(config)) {

            DisablePlc = true;
        }

        /// <summary>
        /// Initializes an instance of an Opus decoder.
        /// </summary>
        /// <param name="input">Audio input to link with.</param>
        public Decoder(IAudioOutput input)
            : this(input.Config) {

            AddInput(input);
        }

        private List<AudioBuffer> Decode(AudioFrame frame, AudioBuffer encodedBuffer, AudioFormat outputFormat) {
            if (encodedBuffer != null) {
                if (_Decoder == null) {
                    // Used only when no remote SDP has supplied a ptime: a first frame with
                    // Duration 40 gives 40, one with Duration 0 gives 20.
                    if (_PacketTime == -1) {
                        if (frame.Duration > 0) {
                            _PacketTime = frame.Duration;
                        }
                        else {
                            _PacketTime = 20;
                        }
                    }
                    _Decoder = new Native(false, Config.ClockRate, Config.ChannelCount, _PacketTime);
                }
                if (_DecodedBuffers == null) {
                    _DecodedBuffers = new List<AudioBuffer>();
                }
                _DecodedBuffers.Clear();
                int missingDuration;
                // One FEC decode of the current packet per call; for example, a 60 ms gap with 20
                // ms recovered leaves 40 ms for concealment below.
                if (MissingDuration > 0) {
                    AudioBuffer fecBuffer = DecodeFec(encodedBuffer);
                    if (fecBuffer != null) {
                        missingDuration = SoundUtility.CalculateDuration(fecBuffer.DataBuffer.Length, Config);
                        if (Log.IsVerboseEnabled) {
                            Log.Verbose("Opus decoder recovered " + missingDuration.ToString() + "ms of audio using forward error correction (FEC).");
                        }
                        MissingDuration -= missingDuration;
                        _DecodedBuffers.Add(fecBuffer);
                    }
                }
                var plcIndex = 0;
                // Each pass subtracts the duration of the buffer it produced, so a 40 ms gap with
                // 20 ms buffers takes two passes; if the last buffer overshoots, MissingDuration
                // ends below zero and the loop stops.
                while (MissingDuration > 0) {
                    AudioBuffer plcBuffer = DecodePlc();
                    if (plcBuffer == null) {
                        // Unable to decode PLC, generate silence
                        plcBuffer = GeneratePlc(MissingDuration);
                    }
                    missingDuration = SoundUtility.CalculateDuration(plcBuffer.DataBuffer.Length, Config);
                    if (Log.IsVerboseEnabled) {
                        Log.Verbose("Opus decoder generated " + missingDuration.ToString() + "ms of audio using packet loss concealment (PLC).");
                    }
                    MissingDuration -= missingDuration;
                    // Concealment buffers are inserted in order ahead of the others, so that concealed
                    // audio plays before the FEC-recovered frame and the current frame.
                    _DecodedBuffers.Insert(plcIndex++, plcBuffer);
                }
                // Added last so the current packet's audio plays after recovered and concealed
                // audio; it may be null, and DoProcessFrame skips null entries.
                _DecodedBuffers.Add(DecodeNormal(encodedBuffer));
                return _DecodedBuffers;
            }
            else {
                // Encoded buffer can be null for marker frames
                return null;
            }
        }

        /// <summary>
        /// A null input asks the native decoder for concealment audio; the flag lets downstream
        /// code tell it apart from real audio.
        /// </summary>
        private AudioBuffer DecodePlc() {
            var buffer = Decode(null, false);
            if (buffer != null) {
                buffer.GeneratedByPlc = true;
            }
            return buffer;
        }

        /// <summary>
        /// The flag marks audio rebuilt from the redundancy carried in the current packet rather
        /// than from its primary data.
        /// </summary>
        private AudioBuffer DecodeFec(AudioBuffer encodedBuffer) {
            var buffer = Decode(encodedBuffer, true);
            if (buffer != null) {
                buffer.RecoveredByFec = true;
            }
            return buffer;
        }

        private AudioBuffer DecodeNormal(AudioBuffer encodedBuffer) {
            return Decode(encodedBuffer, false);
        }

        /// <summary>
        /// Shared by the three decode paths; the byte order of the result is set to match
        /// OutputFormat.
        /// </summary>
        private AudioBuffer Decode(AudioBuffer encodedBuffer, bool fec) {
            var buffer = _Decoder.Decode(encodedBuffer, OutputFormat, fec);
            if (buffer != null) {
                buffer.DataBuffer.LittleEndian = OutputFormat.LittleEndian;
                return buffer;
            }
            return null;
        }

        /// <summary>
        /// Processes the frame.
        /// </summary>
        /// <param name="frame">Frame to be processed.</param>
        /// <param name="inputBuffer">Buffer to be processed.</param>
        protected override void DoProcessFrame(AudioFrame frame, AudioBuffer inputBuffer) {
            var decodedBuffers = Decode(frame, inputBuffer, OutputFormat);
            if (decodedBuffers != null) {
                foreach (var decodedBuffer in decodedBuffers) {
                    if (decodedBuffer != null) {
                        AudioFrame targetFrame;
                        // With a single buffer the incoming frame is reused; with several, each
                        // gets its own clone so their durations and buffers do not overwrite one
                        // another.
                        if (decodedBuffers.Count == 1) {
                            targetFrame = frame;
                        }
                        else {
                            targetFrame = frame.Clone();
                        }
                        // Recomputed from the PCM byte length, so a 20 ms concealment buffer
                        // produces a 20 ms frame whatever the incoming frame's duration was.
                        targetFrame.Duration = SoundUtility.CalculateDuration(decodedBuffer.DataBuffer.Length, OutputConfig);
                        targetFrame.AddBuffer(decodedBuffer);
                        RaiseFrame(targetFrame);
                    }
                }
                // Freed in a second pass only after every frame has been raised.
                foreach (var decodedBuffer in decodedBuffers) {
                    if (decodedBuffer != null) {
                        decodedBuffer.DataBuffer.Free();
                    }
                }
            }
        }

        /// <summary>
        /// Destroys this instance.
        /// </summary>
        protected override void DoDestroy() {
            if (_Decoder != null) {
                _Decoder.Destroy();
                _Decoder = null;
            }
        }

        /// <summary>
        /// Processes the SDP media description.
        /// </summary>
        /// <param name="mediaDescription">Media description to be processed.</param>
        /// <param name="isOffer">True if the SDP description is an offer.</param>
        /// <param name="isLocalDescription">Is the SDP description for the local SDP.</param>
        protected override Error DoProcessSdpMediaDescription(MediaDescription mediaDescription, bool isOffer, bool isLocalDescription) {
            Error error = base.DoProcessSdpMediaDescription(mediaDescription, isOffer, isLocalDescription);
            if (error != null) {
                return error;
            }
            // For the local description, useinbandfec=1 and, when the output has more than one
            // channel, stereo=1 are set on the payload type whose rtpmap matches the input format;
            // if none matches, nothing is added. For the remote description the ptime is taken,
            // defaulting to 20.
            if (isLocalDescription) {
                var mapAttr = mediaDescription.GetRtpMapAttribute(
                    InputFormat.Name,
                    InputFormat.ClockRate,
                    InputFormat.Parameters);

                if (mapAttr != null) {
                    mediaDescription.SetFormatParameterValue(mapAttr.PayloadType, "useinbandfec", "1");
                    if (OutputConfig.ChannelCount > 1) { // stereo
                        mediaDescription.SetFormatParameterValue(mapAttr.PayloadType, "stereo", "1");
                    }
                }
            }
            else {
                var packetTime = 20;
                var packetTimeAttr = mediaDescription.GetPacketTimeAttribute();
                if (packetTimeAttr != null) {
                    packetTime = packetTimeAttr.PacketTime;
                }
                // Overrides any earlier value, but only takes effect if the native decoder has not
                // yet been created.
                _PacketTime = packetTime;
            }
            return null;
        }
    }
}
