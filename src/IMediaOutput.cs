namespace VALMEBEX.LiveSwitch {

    /// <summary>
    /// An element that raises frames to the inputs connected to it.
    /// </summary>
    public interface IMediaOutput<TIOutput, TIInput, TFrame, TBuffer, TBufferCollection, TFormat> : IMediaElement {

        TFormat OutputFormat { get; }

        /// <summary>
        /// Connects both ways: the output also becomes one of the input's inputs. Connecting twice
        /// does nothing.
        /// </summary>
        void AddOutput(TIInput output);
    }
}
