namespace VALMEBEX.LiveSwitch {

    /// <summary>
    /// What a lower simulcast encoding gives up for its lower bitrate.
    /// </summary>
    public enum VideoDegradationPreference {
        /// <summary>Half the pixels and half the frames each step down.</summary>
        Balanced,
        /// <summary>A quarter of the pixels each step down; every frame kept.</summary>
        MaintainFramerate,
        /// <summary>Full size; a quarter of the frames each step down.</summary>
        MaintainResolution
    }
}
