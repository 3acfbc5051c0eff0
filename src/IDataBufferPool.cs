namespace VALMEBEX.LiveSwitch {
	/// <summary>
	/// Hands out buffers whose bytes go back to the pool on DataBuffer.Free.
	/// </summary>
	public interface IDataBufferPool {
		/// <summary>
		/// Big-endian, not cleared: a reused buffer may hold old bytes.
		/// </summary>
		DataBuffer Take(int length);

		DataBuffer Take(int length, bool littleEndian, bool clear);
	}
}
