namespace VALMEBEX.LiveSwitch {

    /// <summary>
    /// How a view fits video into its area.
    /// </summary>
    public enum LayoutScale {
        /// <summary>Whole video shown, aspect kept, bars where it does not fill.</summary>
        Contain = 1,
        /// <summary>Area filled, aspect kept, the video cropped.</summary>
        Cover = 2,
        /// <summary>Area filled, the video stretched.</summary>
        Stretch = 3
    }
}
