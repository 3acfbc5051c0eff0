namespace VALMEBEX.LiveSwitch {
	/// <summary>
	/// A data-channel message: text or bytes. On receipt, RemoteConnectionId is the id of the
	/// connection that sent it.
	/// </summary>
	public class DataMessage {
		public DataMessage(string dataString) {
			DataString = dataString;
		}

		public DataMessage(DataBuffer dataBytes) {
			DataBytes = dataBytes;
		}

		public string DataString { get; private set; }

		public DataBuffer DataBytes { get; private set; }

		public string RemoteConnectionId { get; internal set; }

		internal int Length {
			get { return DataString != null ? Utf8.Encode(DataString).Length : DataBytes.Length; }
		}
	}
}
