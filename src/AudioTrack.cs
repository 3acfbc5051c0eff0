/*
 * Keeps a track's audio elements in a list and answers the generic track's questions about them by
 * type tests: which elements are sources, pipes, sinks, branches, streams, inputs or outputs. The
 * constructor routes an element that takes input through Next and adds any other element directly.
 * The array helpers and BranchFromTracks hand the base class typed arrays and branches.
 */
using System.Collections.Generic;

namespace VALMEBEX.LiveSwitch {

    /// <summary>
    /// A chain of audio elements.
    /// </summary>
    public class AudioTrack
        : MediaTrack<IAudioOutput, AudioOutputCollection, IAudioInput, AudioInputCollection, IAudioElement, AudioSource, AudioSink, AudioPipe, AudioTrack, AudioBranch, AudioFrame, AudioBuffer, AudioBufferCollection, AudioFormat>, IAudioTrack {

        /// <summary>
        /// Insertion order is kept, and Elements returns a copy, so callers cannot change this
        /// list.
        /// </summary>
        private List<IAudioElement> _Elements = new List<IAudioElement>();

        // An input goes in through Next, so a stream is refused here too.
        public AudioTrack(IAudioElement element) {
            if (element is IAudioInput) {
                Next((IAudioInput)element);
            } else {
                // Only an element that is not an IAudioInput, such as a source, is added without
                // going through Next.
                AddElement(element);
            }
        }

        public override string Label {
            get { return "Audio Track"; }
        }

        public override IAudioElement[] Elements {
            get { return _Elements.ToArray(); }
        }

        protected override void AddElement(IAudioElement element) {
            _Elements.Add(element);
        }

        protected override bool IsBranch(IAudioElement element) {
            return element is AudioBranch;
        }

        protected override bool IsSource(IAudioElement element) {
            return element is AudioSource;
        }

        protected override bool IsPipe(IAudioElement element) {
            return element is AudioPipe;
        }

        protected override bool IsSink(IAudioElement element) {
            return element is AudioSink;
        }

        /// <summary>
        /// The audio stream's own element is an AudioPipe and an input, so it also passes IsPipe
        /// and IsInput; IStream is what sets it apart.
        /// </summary>
        protected override bool IsStream(IAudioElement element) {
            return element is IStream;
        }

        protected override bool IsInput(IAudioElement element) {
            return element is IAudioInput;
        }

        protected override bool IsOutput(IAudioElement element) {
            return element is IAudioOutput;
        }

        protected override IAudioOutput[] ArrayFromOutputs(List<IAudioOutput> outputs) {
            return outputs.ToArray();
        }

        protected override AudioSink[] ArrayFromSinks(List<AudioSink> sinks) {
            return sinks.ToArray();
        }

        protected override IAudioInput[] ArrayFromInputs(List<IAudioInput> inputs) {
            return inputs.ToArray();
        }

        protected override AudioBranch BranchFromTracks(AudioTrack[] tracks) {
            return new AudioBranch(tracks);
        }
    }
}
