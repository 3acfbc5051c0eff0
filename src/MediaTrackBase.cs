namespace VALMEBEX.LiveSwitch {

    /// <summary>
    /// What every track offers whatever its media: lifetime events, muting, and the source inputs
    /// and sink outputs found at its ends.
    /// </summary>
    public abstract class MediaTrackBase : Dynamic {

        public abstract event Action0 OnStarted;

        public abstract event Action0 OnStopped;

        public abstract event Action0 OnDestroyed;

        public abstract bool Destroy();

        public abstract bool Muted { get; set; }

        public abstract Future<SourceInput[]> GetSourceInputs();

        public abstract Future<SinkOutput[]> GetSinkOutputs();

        public abstract SourceInput SourceInput { get; set; }

        public abstract SinkOutput SinkOutput { get; set; }

        public abstract Future<object> ChangeSourceInput(SourceInput sourceInput);

        public abstract Future<object> ChangeSinkOutput(SinkOutput sinkOutput);
    }
}
