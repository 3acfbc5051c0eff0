namespace VALMEBEX.LiveSwitch {
    /// <summary>
    /// What a stream hands its media description manager to create a section.
    /// </summary>
    internal abstract class MediaDescriptionRequirements : MediaDescriptionRequirementsBase {

        /// <summary>
        /// The local DTLS identity; null when DTLS is not used.
        /// </summary>
        public DtlsParameters DtlsParameters { get; set; }
    }
}
