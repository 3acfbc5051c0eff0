namespace VALMEBEX.LiveSwitch {

    /// <summary>
    /// The start of a track: raises the frames it produces to its outputs, and captures from one
    /// of the inputs it lists.
    /// </summary>
    public abstract class MediaSource<TIOutput, TIInput, TIInputCollection, TSource, TFrame, TBuffer, TBufferCollection, TFormat>
        : MediaElement
        where TIOutput : class, IMediaOutput<TIOutput, TIInput, TFrame, TBuffer, TBufferCollection, TFormat>
        where TIInput : class, IMediaInput<TIOutput, TIInput, TFrame, TBuffer, TBufferCollection, TFormat>
        where TIInputCollection : IMediaInputCollection<TIOutput, TIInput, TFrame, TBuffer, TBufferCollection, TFormat, TIInputCollection>
        where TFrame : MediaFrame<TBuffer, TBufferCollection, TFormat, TFrame>
        where TBuffer : MediaBuffer<TFormat, TBuffer>
        where TBufferCollection : MediaBufferCollection<TBuffer, TBufferCollection, TFormat>
        where TFormat : MediaFormat<TFormat> {

        private TIInputCollection _Outputs;

        protected MediaSource(TFormat outputFormat, TIInputCollection outputs) {
            OutputFormat = outputFormat;
            _Outputs = outputs;
        }

        public TFormat OutputFormat { get; private set; }

        public TIInput[] Outputs {
            get { return _Outputs.Values; }
        }

        public void AddOutput(TIInput output) {
            if (_Outputs.Add(output)) {
                output.AddInput((TIOutput)(object)this);
            }
        }

        protected void RaiseFrame(TFrame frame) {
            if (Passing) {
                foreach (var output in _Outputs.Values) {
                    output.ProcessFrame(frame);
                }
            }
        }

        public override string PipelineJson {
            get { return PipelineJsonWith(Outputs); }
        }

        public SourceInput Input { get; set; }

        public abstract Future<SourceInput[]> GetInputs();

        // Switches to the given input; a device source restarts its capture here.
        public virtual Future<object> ChangeInput(SourceInput input) {
            Input = input;
            var promise = new Promise<object>();
            promise.Resolve(null);
            return promise;
        }

        // Starts capturing; a device source starts here, the base has nothing to start.
        public virtual Future<object> Start() {
            var promise = new Promise<object>();
            promise.Resolve(null);
            return promise;
        }

        // Stops capturing; a device source stops here.
        public virtual Future<object> Stop() {
            var promise = new Promise<object>();
            promise.Resolve(null);
            return promise;
        }
    }
}
