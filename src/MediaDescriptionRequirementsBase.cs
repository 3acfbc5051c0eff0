namespace VALMEBEX.LiveSwitch {
    /// <summary>
    /// What a stream hands its media description manager when a description is processed.
    /// </summary>
    internal abstract class MediaDescriptionRequirementsBase {
    }
}
