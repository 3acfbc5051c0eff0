/*
 * Chooses the echo-cancellation processor, using the Dmo one where IsSupported allows and
 * otherwise the AudioProcessing one at AudioConfig(16000, 1), and plays mixed output through an
 * NAudio sink.
 */
namespace VALMEBEX.LiveSwitch.ActiveX {
    public class AecContext : VALMEBEX.LiveSwitch.AecContext {
        protected override AecPipe CreateProcessor() {
            if (VALMEBEX.LiveSwitch.Dmo.AecProcessor.IsSupported()) {
                return new VALMEBEX.LiveSwitch.Dmo.AecProcessor();
            } else {
                return new VALMEBEX.LiveSwitch.AudioProcessing.AecProcessor(new AudioConfig(16000, 1));
            }
        }
        protected override AudioSink CreateOutputMixerSink(AudioConfig config) {
            return new VALMEBEX.LiveSwitch.NAudio.Sink(config);
        }
    }
}
