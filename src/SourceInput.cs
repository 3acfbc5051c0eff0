namespace VALMEBEX.LiveSwitch {

    /// <summary>
    /// One input a source can capture from, such as a camera or a microphone.
    /// </summary>
    public class SourceInput {

        public string Id { get; set; }

        public string Name { get; set; }

        public SourceInput(string id, string name) {
            Id = id;
            Name = name;
        }
    }
}
