namespace VALMEBEX.LiveSwitch {

    /// <summary>
    /// The outputs an input takes its frames from.
    /// </summary>
    public interface IMediaOutputCollection<TIOutput, TIInput, TFrame, TBuffer, TBufferCollection, TFormat, TIOutputCollection> {

        TIOutput[] Values { get; }

        /// <summary>
        /// False when the output is already in the collection.
        /// </summary>
        bool Add(TIOutput value);
    }
}
