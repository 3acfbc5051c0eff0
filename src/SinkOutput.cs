namespace VALMEBEX.LiveSwitch {

    /// <summary>
    /// One output a sink can render to, such as a speaker.
    /// </summary>
    public class SinkOutput {

        public string Id { get; set; }

        public string Name { get; set; }

        public SinkOutput(string id, string name) {
            Id = id;
            Name = name;
        }
    }
}
