namespace VALMEBEX.LiveSwitch.Sctp {
    /// <summary>
    /// The SCTP transport's values.
    /// </summary>
    public static class Transport {

        /// <summary>
        /// No limit on the message size.
        /// </summary>
        public const long Unset = -1;
    }
}
