namespace VALMEBEX.LiveSwitch {

    /// <summary>
    /// A part of a media pipeline: a source, pipe, sink, branch or stream. Tracks read and write
    /// these flags through their first and last elements.
    /// </summary>
    public interface IMediaElement {

        string Label { get; }

        bool Deactivated { get; set; }

        bool Disabled { get; }

        bool Paused { get; }

        bool Persistent { get; set; }

        bool Muted { get; set; }

        /// <summary>
        /// JSON of this element and of everything downstream of it.
        /// </summary>
        string PipelineJson { get; }

        /// <summary>
        /// True only for the call that destroyed the element.
        /// </summary>
        bool Destroy();
    }
}
