namespace VALMEBEX.LiveSwitch {
    /// <summary>
    /// How a FileStream opens its file. Writing is all the project needs so far.
    /// </summary>
    public enum FileStreamAccess {
        /// <summary>
        /// A new or emptied file.
        /// </summary>
        Write
    }
}
