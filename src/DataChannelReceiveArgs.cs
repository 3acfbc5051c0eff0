namespace VALMEBEX.LiveSwitch {
	/// <summary>
	/// What a data channel hands its OnReceive callback.
	/// </summary>
	public class DataChannelReceiveArgs {
		internal DataChannelReceiveArgs(DataMessage dataMessage) {
			DataMessage = dataMessage;
		}

		public DataMessage DataMessage { get; private set; }

		public string DataString {
			get { return DataMessage.DataString; }
		}

		public DataBuffer DataBytes {
			get { return DataMessage.DataBytes; }
		}
	}
}
