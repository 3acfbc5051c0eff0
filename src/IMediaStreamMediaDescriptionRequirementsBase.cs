namespace VALMEBEX.LiveSwitch {
    /// <summary>
    /// Requirements of an audio or video stream's section.
    /// </summary>
    internal interface IMediaStreamMediaDescriptionRequirementsBase {
        bool LocalMuted { get; }
    }
}
