/*
 * Carries the SCTP port and maximum message size that DataStreamMediaDescriptionManager writes
 * into local SDP.
 */
namespace VALMEBEX.LiveSwitch {
    internal class DataStreamMediaDescriptionRequirements : MediaDescriptionRequirements {

        public DataStreamMediaDescriptionRequirements() {
        }

        public int SctpPort { get; set; }

        public long MaxMessageSize { get; set; }

    }
}
