namespace VALMEBEX.LiveSwitch {

    /// <summary>
    /// The end of a track: consumes the frames of its input format, and renders to one of the
    /// outputs it lists.
    /// </summary>
    public abstract class MediaSink<TIOutput, TIOutputCollection, TIInput, TSink, TFrame, TBuffer, TBufferCollection, TFormat>
        : MediaElement
        where TIOutput : class, IMediaOutput<TIOutput, TIInput, TFrame, TBuffer, TBufferCollection, TFormat>
        where TIOutputCollection : IMediaOutputCollection<TIOutput, TIInput, TFrame, TBuffer, TBufferCollection, TFormat, TIOutputCollection>
        where TIInput : class, IMediaInput<TIOutput, TIInput, TFrame, TBuffer, TBufferCollection, TFormat>
        where TFrame : MediaFrame<TBuffer, TBufferCollection, TFormat, TFrame>
        where TBuffer : MediaBuffer<TFormat, TBuffer>
        where TBufferCollection : MediaBufferCollection<TBuffer, TBufferCollection, TFormat>
        where TFormat : MediaFormat<TFormat> {

        private TIOutputCollection _Inputs;

        protected MediaSink(TFormat inputFormat, TIOutputCollection inputs) {
            InputFormat = inputFormat;
            _Inputs = inputs;
        }

        public TFormat InputFormat { get; private set; }

        public void AddInput(TIOutput input) {
            if (_Inputs.Add(input)) {
                input.AddOutput((TIInput)(object)this);
            }
        }

        // A frame with no buffer of the input format is passed over.
        public void ProcessFrame(TFrame frame) {
            if (Passing) {
                var buffer = frame.GetBuffer(InputFormat);
                if (buffer != null) {
                    DoProcessFrame(frame, buffer);
                }
            }
        }

        protected abstract void DoProcessFrame(TFrame frame, TBuffer inputBuffer);

        public SinkOutput Output { get; set; }

        public abstract Future<SinkOutput[]> GetOutputs();

        // Switches to the given output; a device sink reopens its output here.
        public virtual Future<object> ChangeOutput(SinkOutput output) {
            Output = output;
            var promise = new Promise<object>();
            promise.Resolve(null);
            return promise;
        }
    }
}
