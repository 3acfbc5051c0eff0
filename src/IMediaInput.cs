namespace VALMEBEX.LiveSwitch {

    /// <summary>
    /// An element that takes the frames raised by the outputs connected to it.
    /// </summary>
    public interface IMediaInput<TIOutput, TIInput, TFrame, TBuffer, TBufferCollection, TFormat> : IMediaElement {

        /// <summary>
        /// The format of the frame buffer the input works on; null takes the frame's newest buffer.
        /// </summary>
        TFormat InputFormat { get; }

        /// <summary>
        /// Connects both ways, like IMediaOutput.AddOutput.
        /// </summary>
        void AddInput(TIOutput input);

        void ProcessFrame(TFrame frame);
    }
}
