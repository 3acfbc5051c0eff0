namespace VALMEBEX.LiveSwitch {

    /// <summary>
    /// Echo cancellation shared by local and remote media: the processor local media passes its
    /// captured audio through, and the one output sink all remote media play to (the echo the
    /// processor removes). Both are made on first use, the sink at the processor's config.
    /// </summary>
    public abstract class AecContext {

        private AecPipe _Processor;

        private AudioSink _OutputMixerSink;

        private object _Lock = new object();

        protected abstract AecPipe CreateProcessor();

        protected abstract AudioSink CreateOutputMixerSink(AudioConfig config);

        public AecPipe Processor {
            get {
                lock (_Lock) {
                    return _Processor ?? (_Processor = CreateProcessor());
                }
            }
        }

        // Persistent: destroying one remote media's track leaves it to the others.
        public AudioSink OutputMixerSink {
            get {
                var config = Processor.Config;
                lock (_Lock) {
                    if (_OutputMixerSink == null) {
                        _OutputMixerSink = CreateOutputMixerSink(config);
                        _OutputMixerSink.Persistent = true;
                    }
                    return _OutputMixerSink;
                }
            }
        }
    }
}
