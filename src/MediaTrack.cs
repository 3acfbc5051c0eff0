/*
 * A media track is an ordered chain of pipeline elements, which the derived class stores and
 * exposes through Elements. The Next overloads build the chain. Each call links the current last
 * element's output to the new element's input, or to every open sub-track end when the chain ends
 * in a branch, and then calls AddElement. Most properties read the ends of the chain. The first
 * element supplies the source, input format, deactivation and disabled state; the last supplies
 * the sink, output format and paused state. Sinks, inputs, outputs and searches also recurse into
 * branches. Destroy, Muted and the source and sink accessors forward to the elements.
 */
using System;
using System.Collections.Generic;

namespace VALMEBEX.LiveSwitch {

    public abstract class MediaTrack<
        TIOutput, TIOutputCollection, TIInput, TIInputCollection, TIElement, TSource, TSink, TPipe, TTrack, 
        TBranch, TFrame, TBuffer, TBufferCollection, TFormat>
        : MediaTrackBase
        where TIOutput : class, IMediaOutput<TIOutput, TIInput, TFrame, TBuffer, TBufferCollection, TFormat>, TIElement
        where TIOutputCollection : IMediaOutputCollection<TIOutput, TIInput, TFrame, TBuffer, TBufferCollection, TFormat, TIOutputCollection>
        where TIInput : class, IMediaInput<TIOutput, TIInput, TFrame, TBuffer, TBufferCollection, TFormat>, TIElement
        where TIInputCollection : IMediaInputCollection<TIOutput, TIInput, TFrame, TBuffer, TBufferCollection, TFormat, TIInputCollection>
        where TIElement : IMediaElement
        where TSource : MediaSource<TIOutput, TIInput, TIInputCollection, TSource, TFrame, TBuffer, TBufferCollection, TFormat>, TIOutput
        where TSink : MediaSink<TIOutput, TIOutputCollection, TIInput, TSink, TFrame, TBuffer, TBufferCollection, TFormat>, TIInput
        where TPipe : MediaPipe<TIOutput, TIOutputCollection, TIInput, TIInputCollection, TPipe, TFrame, TBuffer, TBufferCollection, TFormat>, TIOutput, TIInput
        where TTrack : MediaTrack<TIOutput, TIOutputCollection, TIInput, TIInputCollection, TIElement, TSource, TSink, TPipe, TTrack, TBranch, TFrame, TBuffer, TBufferCollection, TFormat>
        where TBranch : MediaBranch<TIOutput, TIOutputCollection, TIInput, TIInputCollection, TIElement, TSource, TSink, TPipe, TTrack, TBranch, TFrame, TBuffer, TBufferCollection, TFormat>, TIElement
        where TFrame : MediaFrame<TBuffer, TBufferCollection, TFormat, TFrame>
        where TBuffer : MediaBuffer<TFormat, TBuffer>
        where TBufferCollection : MediaBufferCollection<TBuffer, TBufferCollection, TFormat>
        where TFormat : MediaFormat<TFormat> {

        // Assigned once per instance; ExternalId is a separate value set by callers.
        private string _Id = Utility.GenerateId();

        public string Id {
            get { return _Id; }
        }

        public string ExternalId { get; set; }

        public bool Persistent { get; set; }

        public abstract string Label {
            get;
        }

        #region Events

        // Derived classes raise this and OnStopped through the protected Raise methods, while
        // OnDestroyed is raised only by Destroy below.
        public override event Action0 OnStarted;

        // Copying the delegate to a local before the null check means handlers removed between the
        // check and the call cannot cause a call through null.
        protected void RaiseOnStarted() {
            var handler = OnStarted;
            if (handler != null) {
                handler();
            }
        }

        public override event Action0 OnStopped;

        protected void RaiseOnStopped() {
            var handler = OnStopped;
            if (handler != null) {
                handler();
            }
        }

        public override event Action0 OnDestroyed;

        #endregion

        #region Build

        #region Util

        // Both ends come from Elements, so they are correct only if Elements lists entries in
        // chain order. With no elements they yield the default, which the checks below compare
        // with null.
        public TIElement FirstElement {
            get {
                return Utility.FirstOrDefault(Elements);
            }
        }

        public TIElement LastElement {
            get {
                return Utility.LastOrDefault(Elements);
            }
        }

        #endregion

        // Deactivation state lives on the first element only. An empty track reports false and
        // ignores assignments.
        public bool Deactivated {
            get {
                var target = FirstElement;
                if (target != null) {
                    return target.Deactivated;
                }
                return false;
            }
            set {
                var target = FirstElement;
                if (target != null) {
                    target.Deactivated = value;
                }
            }
        }

        // Disabled is read from the first element, while Paused below is read from the last. The
        // two flags can therefore come from different elements of the same chain.
        public bool Disabled {
            get {
                var target = FirstElement;
                if (target != null) {
                    return target.Disabled;
                }
                return false;
            }
        }

        public bool Paused {
            get {
                var target = LastElement;
                if (target != null) {
                    return target.Paused;
                }
                return false;
            }
        }

        #region Formats

        // Returns the default when the track is empty or its first element is not an input.
        public TFormat InputFormat {
            get {
                var target = FirstElement;
                if (target != null) {
                    if (IsInput(target)) {
                        return ((TIInput)target).InputFormat;
                    }
                }
                return default(TFormat);
            }
        }

        // Returns the default when the track is empty or its last element is not an output.
        public TFormat OutputFormat {
            get {
                var target = LastElement;
                if (target != null) {
                    if (IsOutput(target)) {
                        return ((TIOutput)target).OutputFormat;
                    }
                }
                return default(TFormat);
            }
        }

        #endregion

        #region Source

        // Only an element at the very front counts; sources inside a branch further along are not
        // searched.
        public TSource Source {
            get {
                var target = FirstElement;
                if (target != null) {
                    if (IsSource(target)) {
                        return (TSource)target;
                    }
                }
                return default(TSource);
            }
        }

        #endregion

        #region Sinks

        // Looks at the last element alone; Sinks and ActiveSink look through a trailing branch.
        public TSink Sink {
            get {
                TIElement target = LastElement;
                if (target != null) {
                    if (IsSink(target)) {
                        return (TSink)target;
                    }
                }
                return default(TSink);
            }
        }

        // When the track ends in a branch, each sub-track's Sinks are gathered in track order.
        // Nested branches therefore flatten into one array, depth first.
        public TSink[] Sinks {
            get {
                var results = new List<TSink>();
                TIElement target = LastElement;
                if (IsSink(target)) {
                    results.Add((TSink)target);
                } else if (IsBranch(target)) {
                    var branch = (TBranch)target;
                    foreach (var track in branch.Tracks) {
                        if (track != null) {
                            results.AddRange(track.Sinks);
                        }
                    }
                }
                return ArrayFromSinks(results);
            }
        }

        // Prefers this track's own sink if it is not disabled. Otherwise it follows a trailing
        // branch's ActiveTrack down recursively. For example, a branch whose first track is
        // disabled resolves to the second track's active sink. A disabled final sink gives the
        // default unless IsBranch also accepts it.
        public TSink ActiveSink {
            get {
                TSink sink = Sink;
                if (sink != null && !sink.Disabled) {
                    return sink;
                }
                TIElement target = LastElement;
                if (IsBranch(target)) {
                    var branch = (TBranch)target;
                    TTrack track = branch.ActiveTrack;
                    if (track != null) {
                        return track.ActiveSink;
                    }
                }
                return default(TSink);
            }
        }

        #endregion

        #region Inputs

        // The first entry of Inputs, which may come from inside a leading branch.
        public TIInput Input {
            get {
                TIInput[] inputs = Inputs;
                if (inputs.Length == 0) {
                    return default(TIInput);
                }
                return inputs[0];
            }
        }

        // A track started with Next(branch) has that branch as its first element, so the inputs of
        // each of its sub-tracks are collected, recursively.
        public TIInput[] Inputs {
            get {
                var results = new List<TIInput>();
                TIElement target = FirstElement;
                if (IsInput(target)) {
                    results.Add((TIInput)target);
                } else if (IsBranch(target)) {
                    var branch = (TBranch)target;
                    foreach (var track in branch.Tracks) {
                        if (track != null) {
                            results.AddRange(track.Inputs);
                        }
                    }
                }
                return ArrayFromInputs(results);
            }
        }

        #endregion

        #region Outputs

        // The first entry of Outputs, which may come from inside a trailing branch.
        public TIOutput Output {
            get {
                TIOutput[] outputs = Outputs;
                if (outputs.Length == 0) {
                    return default(TIOutput);
                }
                return outputs[0];
            }
        }

        // Mirrors Inputs at the other end of the chain: a trailing branch contributes each
        // sub-track's outputs, recursively.
        public TIOutput[] Outputs {
            get {
                var results = new List<TIOutput>();
                TIElement target = LastElement;
                if (IsOutput(target)) {
                    results.Add((TIOutput)target);
                } else if (IsBranch(target)) {
                    var branch = (TBranch)target;
                    foreach (var track in branch.Tracks) {
                        if (track != null) {
                            results.AddRange(track.Outputs);
                        }
                    }
                }
                return ArrayFromOutputs(results);
            }
        }

        #endregion

        // True only while a branch is the last element. Appending an input through Next makes that
        // input last, which merges the branch paths into it.
        public bool IsBranched {
            get {
                return !IsEmpty && IsBranch(LastElement);
            }
        }

        // A sink at the end closes the track, and both Next overloads refuse to extend it.
        public bool IsTerminated {
            get {
                return !IsEmpty && IsSink(LastElement);
            }
        }

        // An empty track has no first element, so Next adds the first element without linking
        // anything to it.
        public bool IsEmpty {
            get {
                return FirstElement == null;
            }
        }

        // Appends one input. The order is: reject streams and terminated tracks, link from the
        // current end, then record the element. Linking must come before AddElement because
        // LastElement must still be the previous end. A null argument changes nothing; the track
        // is returned for chaining in every case.
        public TTrack Next(TIInput next) {
            if (next != null) {
                if (IsStream(next)) {
                    throw new System.Exception("A stream cannot belong to a media track.");
                }
                if (IsTerminated) {
                    throw new System.Exception("Cannot add to a terminated track.");
                }
                if (!IsEmpty) {
                    // After a branch, the new input is wired to the end of every open sub-track,
                    // merging those paths into it.
                    if (IsBranched) {
                        AddToBranch((TBranch)LastElement, next);
                    } else {
                        ((TIOutput)LastElement).AddOutput(next);
                    }
                }
                AddElement(next);
            }
            return (TTrack)this;
        }

        // Recurses through nested branches and skips sub-tracks that are empty or end in a sink.
        // For example, a branch with tracks [ending in pipe A, ending in sink B, empty] links only
        // A's output to next.
        private void AddToBranch(TBranch branch, TIInput next) {
            foreach (var track in branch.Tracks) {
                if (track != null && !track.IsTerminated && !track.IsEmpty) {
                    if (track.IsBranched) {
                        AddToBranch((TBranch)track.LastElement, next);
                    } else {
                        ((TIOutput)track.LastElement).AddOutput(next);
                    }
                }
            }
        }

        // Appends a branch by connecting the current last element's output to the first element of
        // each non-empty sub-track. A branch cannot directly follow another branch; appending an
        // input first merges the paths so that branching is allowed again.
        public TTrack Next(TBranch branch) {
            if (branch != null) {
                if (IsBranched) {
                    throw new System.Exception("Cannot branch a branched track. Try merging first.");
                }
                if (IsTerminated) {
                    throw new System.Exception("Cannot branch a terminated track.");
                }
                // The cast relies on the last element being an output, because branched and
                // terminated ends were rejected above. An empty track records the branch without
                // linking.
                if (!IsEmpty) {
                    foreach (var track in branch.Tracks) {
                        if (track != null && !track.IsEmpty) {
                            ((TIOutput)LastElement).AddOutput((TIInput)track.FirstElement);
                        }
                    }
                }
                AddElement(branch);
            }
            return (TTrack)this;
        }

        // BranchFromTracks wraps the array in the derived branch type, and the result then goes
        // through the same checks as any other branch.
        public TTrack Next(TTrack[] tracks) {
            return Next(BranchFromTracks(tracks));
        }

        // Derived classes store the element here, and Elements must then report it last for the
        // linking in Next to follow the chain.
        protected abstract void AddElement(TIElement element);

        #region Find

        public abstract TIElement[] Elements {
            get;
        }

        // Searches recursively and returns the first match in the traversal order of FindElements,
        // or the default when nothing matches.
        public TIElement FindElement(Function1<TIElement, bool> where) {
            return FindElement(where, true);
        }

        public TIElement FindElement(Function1<TIElement, bool> where, bool recurse) {
            var results = FindElements(where, recurse);
            if (results.Count == 0) {
                return default(TIElement);
            }
            return results[0];
        }

        public System.Collections.Generic.List<TIElement> FindElements(Function1<TIElement, bool> where) {
            return FindElements(where, true);
        }

        // Pre-order search: each element is tested first. If it is a branch and recurse is true,
        // its sub-tracks are searched before moving on to the next element. A branch element can
        // match itself as well as through its contents.
        public System.Collections.Generic.List<TIElement> FindElements(Function1<TIElement, bool> where, bool recurse) {
            List<TIElement> results = new List<TIElement>();
            var elements = Elements;
            foreach (var element in elements) {
                if (where(element)) {
                    results.Add(element);
                }
                if (recurse && IsBranch(element)) {
                    var branch = (TBranch)element;
                    var tracks = branch.Tracks;
                    foreach (var track in tracks) {
                        if (track != null) {
                            results.AddRange(track.FindElements(where, recurse));
                        }
                    }
                }
            }
            return results;
        }

        public T FindElement<T>() where T : TIElement {
            return FindElement<T>(true);
        }

        public T FindElement<T>(bool recurse) where T : TIElement {
            var results = FindElements<T>(recurse);
            if (results.Count == 0) {
                return default(T);
            }
            return results[0];
        }

        public System.Collections.Generic.List<T> FindElements<T>() where T : TIElement {
            return FindElements<T>(true);
        }

        // Uses the same traversal as the predicate version, but matches by runtime type, so a
        // branch element itself is tested against T as well.
        public System.Collections.Generic.List<T> FindElements<T>(bool recurse) where T : TIElement {
            var results = new List<T>();
            var elements = Elements;
            foreach (var element in elements) {
                if (element is T) {
                    results.Add((T)element);
                }
                if (recurse && IsBranch(element)) {
                    var branch = (TBranch)element;
                    var tracks = branch.Tracks;
                    foreach (var track in tracks) {
                        if (track != null) {
                            results.AddRange(track.FindElements<T>(recurse));
                        }
                    }
                }
            }
            return results;
        }

        protected abstract bool IsBranch(TIElement element);

        protected abstract bool IsSource(TIElement element);

        protected abstract bool IsPipe(TIElement element);

        protected abstract bool IsSink(TIElement element);

        protected abstract bool IsStream(TIElement element);

        protected abstract bool IsInput(TIElement element);

        protected abstract bool IsOutput(TIElement element);

        protected abstract TIOutput[] ArrayFromOutputs(List<TIOutput> outputs);

        protected abstract TSink[] ArrayFromSinks(List<TSink> sinks);

        protected abstract TIInput[] ArrayFromInputs(List<TIInput> inputs);

        protected abstract TBranch BranchFromTracks(TTrack[] tracks);

        #endregion

        #endregion

        #region Destroy

        // Destroys every non-persistent element. OnDestroyed is raised only if at least one
        // element's Destroy returned true. A track whose elements are all persistent or already
        // destroyed returns false and raises nothing.
        public override bool Destroy() {
            bool destroyed = false;
            foreach (var element in Elements) {
                if (!element.Persistent && element.Destroy()) {
                    destroyed = true;
                }
            }
            if (destroyed) {
                var handler = OnDestroyed;
                if (handler != null) {
                    handler();
                }
            }
            return destroyed;
        }

        #endregion

        // Any muted element makes the track report muted. Setting writes the value to every
        // element in the chain.
        public override bool Muted {
            get {
                var elements = Elements;
                for (var i = 0; i < elements.Length; i++) {
                    var element = elements[i];
                    if (element.Muted) {
                        return true;
                    }
                }
                return false;
            }
            set {
                var elements = Elements;
                for (var i = 0; i < elements.Length; i++) {
                    var element = elements[i];
                    element.Muted = value;
                }
            }
        }

        // An empty track yields the JSON literal null, which MediaBranch.PipelineJson places as is
        // inside its array.
        public string PipelineJson {
            get {
                var firstElement = FirstElement;
                if (firstElement != null) {
                    return firstElement.PipelineJson;
                }
                return "null";
            }
        }

        // Without a leading source, this returns a promise already resolved with an empty array
        // instead of a failure, unlike ChangeSourceInput, which rejects.
        public override Future<SourceInput[]> GetSourceInputs() {
            var source = Source;
            if (source != null) {
                return source.GetInputs();
            }
            var promise = new Promise<SourceInput[]>();
            promise.Resolve(new SourceInput[0]);
            return promise;
        }

        // Goes through ActiveSink, so a trailing branch resolves to the sink of its first active
        // sub-track.
        public override Future<SinkOutput[]> GetSinkOutputs() {
            var sink = ActiveSink;
            if (sink != null) {
                return sink.GetOutputs();
            }
            var promise = new Promise<SinkOutput[]>();
            promise.Resolve(new SinkOutput[0]);
            return promise;
        }

        // Reads return null and writes are ignored when the first element is not a source.
        public override SourceInput SourceInput {
            get {
                var source = Source;
                if (source != null) {
                    return source.Input;
                }
                return null;
            }
            set {
                var source = Source;
                if (source != null) {
                    source.Input = value;
                }
            }
        }

        // Targets ActiveSink; reads return null and writes are ignored when no active sink is
        // found.
        public override SinkOutput SinkOutput {
            get {
                var sink = ActiveSink;
                if (sink != null) {
                    return sink.Output;
                }
                return null;
            }
            set {
                var sink = ActiveSink;
                if (sink != null) {
                    sink.Output = value;
                }
            }
        }

        // Reports a missing source as a rejected promise rather than a thrown exception, so
        // callers see the error through the future.
        public override Future<object> ChangeSourceInput(SourceInput sourceInput) {
            var source = Source;
            if (source != null) {
                return source.ChangeInput(sourceInput);
            }
            var promise = new Promise<object>();
            promise.Reject(new Exception("Track has no source."));
            return promise;
        }

        // Like ChangeSourceInput, this rejects the promise when ActiveSink finds no enabled sink,
        // including through trailing branches.
        public override Future<object> ChangeSinkOutput(SinkOutput sinkOutput) {
            var sink = ActiveSink;
            if (sink != null) {
                return sink.ChangeOutput(sinkOutput);
            }
            var promise = new Promise<object>();
            promise.Reject(new Exception("Track has no active sink."));
            return promise;
        }

    }
}
