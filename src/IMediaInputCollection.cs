namespace VALMEBEX.LiveSwitch {

    /// <summary>
    /// The inputs an output raises its frames to.
    /// </summary>
    public interface IMediaInputCollection<TIOutput, TIInput, TFrame, TBuffer, TBufferCollection, TFormat, TIInputCollection> {

        TIInput[] Values { get; }

        /// <summary>
        /// False when the input is already in the collection.
        /// </summary>
        bool Add(TIInput value);
    }
}
