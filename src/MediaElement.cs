using System;

namespace VALMEBEX.LiveSwitch {

    /// <summary>
    /// State shared by sources, pipes and sinks. Frames pass an element, in or out, only while it
    /// is not deactivated, disabled, paused, muted or destroyed.
    /// </summary>
    public abstract class MediaElement : Dynamic, IMediaElement {

        private bool _Destroyed;

        private object _DestroyLock = new object();

        public abstract string Label {
            get;
        }

        public bool Deactivated { get; set; }

        public bool Disabled { get; set; }

        public bool Paused { get; set; }

        public bool Persistent { get; set; }

        public bool Muted { get; set; }

        protected bool Passing {
            get { return !Deactivated && !Disabled && !Paused && !Muted && !_Destroyed; }
        }

        public virtual string PipelineJson {
            get { return PipelineJsonWith(null); }
        }

        // The element's label, and the pipeline JSON of each output when it has outputs.
        protected string PipelineJsonWith(IMediaElement[] outputs) {
            return JsonSerializer.SerializeObject(this, (element, jsonObject) => {
                jsonObject["label"] = JsonSerializer.SerializeString(Label);
                if (outputs != null) {
                    jsonObject["outputs"] = "[" + string.Join(", ", Array.ConvertAll(outputs, output => output.PipelineJson)) + "]";
                }
            });
        }

        // Only the first call runs DoDestroy and returns true.
        public bool Destroy() {
            lock (_DestroyLock) {
                if (_Destroyed) {
                    return false;
                }
                _Destroyed = true;
            }
            DoDestroy();
            return true;
        }

        protected virtual void DoDestroy() {
        }
    }
}
