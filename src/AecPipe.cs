namespace VALMEBEX.LiveSwitch {

    /// <summary>
    /// Removes the echo of what the speaker plays from the captured audio; raw audio of one config
    /// in and out.
    /// </summary>
    public abstract class AecPipe : AudioPipe {

        protected AecPipe(AudioConfig config) : base(new Pcm.Format(config), new Pcm.Format(config)) {
        }
    }
}
