/*
 * A middle element of a track, acting as an output for upstream elements and an input for
 * downstream ones. Linking on either side records the link here and, when the link is new, calls
 * the other element so that both sides hold it. ProcessFrame lets through frames that pass the
 * element's flags and carry a buffer of the input format. The subclass then does its work in
 * DoProcessFrame and calls RaiseFrame to hand the frame to each output.
 */
namespace VALMEBEX.LiveSwitch {

    /// <summary>
    /// The middle of a track: takes the frames of its input format, adds a buffer of its output
    /// format to them and raises them on.
    /// </summary>
    public abstract class MediaPipe<TIOutput, TIOutputCollection, TIInput, TIInputCollection, TPipe, TFrame, TBuffer, TBufferCollection, TFormat>
        : MediaElement
        where TIOutput : class, IMediaOutput<TIOutput, TIInput, TFrame, TBuffer, TBufferCollection, TFormat>
        where TIOutputCollection : IMediaOutputCollection<TIOutput, TIInput, TFrame, TBuffer, TBufferCollection, TFormat, TIOutputCollection>
        where TIInput : class, IMediaInput<TIOutput, TIInput, TFrame, TBuffer, TBufferCollection, TFormat>
        where TIInputCollection : IMediaInputCollection<TIOutput, TIInput, TFrame, TBuffer, TBufferCollection, TFormat, TIInputCollection>
        where TFrame : MediaFrame<TBuffer, TBufferCollection, TFormat, TFrame>
        where TBuffer : MediaBuffer<TFormat, TBuffer>
        where TBufferCollection : MediaBufferCollection<TBuffer, TBufferCollection, TFormat>
        where TFormat : MediaFormat<TFormat> {

        /// <summary>
        /// The names are crossed: _Inputs holds upstream elements, which have the type TIOutput,
        /// and _Outputs holds downstream elements, which have the type TIInput.
        /// </summary>
        private TIOutputCollection _Inputs;

        private TIInputCollection _Outputs;

        protected MediaPipe(TFormat inputFormat, TFormat outputFormat, TIOutputCollection inputs, TIInputCollection outputs) {
            InputFormat = inputFormat;
            OutputFormat = outputFormat;
            _Inputs = inputs;
            _Outputs = outputs;
        }

        public TFormat InputFormat { get; private set; }

        public TFormat OutputFormat { get; private set; }

        public TIInput[] Outputs {
            get { return _Outputs.Values; }
        }

        public void AddInput(TIOutput input) {
            if (_Inputs.Add(input)) {
                // A duplicate makes Add return false, which ends the back-and-forth: the other
                // side's AddOutput calls AddInput here again and stops. The cast through object
                // throws InvalidCastException if the subclass is not a TIInput.
                input.AddOutput((TIInput)(object)this);
            }
        }

        public void AddOutput(TIInput output) {
            if (_Outputs.Add(output)) {
                output.AddInput((TIOutput)(object)this);
            }
        }

        // A frame with no buffer of the input format is passed over.
        public virtual void ProcessFrame(TFrame frame) {
            if (Passing) {
                var buffer = frame.GetBuffer(InputFormat);
                if (buffer != null) {
                    // The subclass gets the newest buffer of the input format, so it need not look
                    // it up again.
                    DoProcessFrame(frame, buffer);
                }
            }
        }

        protected abstract void DoProcessFrame(TFrame frame, TBuffer inputBuffer);

        protected void RaiseFrame(TFrame frame) {
            // Passing is checked again when the frame is raised, so a frame raised after the pipe
            // was paused, muted or destroyed is dropped.
            if (Passing) {
                foreach (var output in _Outputs.Values) {
                    output.ProcessFrame(frame);
                }
            }
        }

        public override string PipelineJson {
            // Each output adds its own PipelineJson, so the result nests the whole downstream
            // chain from this pipe.
            get { return PipelineJsonWith(Outputs); }
        }
    }
}
