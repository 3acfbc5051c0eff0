using System;

namespace VALMEBEX.LiveSwitch {
	/// <summary>
	/// The fixed RTP header of RFC 3550 section 5.1, version 2, with up to 15 CSRCs. Padding and
	/// header extensions are not supported: they are written as 0, and a header with the
	/// padding or the extension bit reads as null.
	/// </summary>
	public class RtpPacketHeader {
		private long[] _ContributingSources = new long[0];

		public bool Marker { get; set; }

		/// <summary>
		/// 7 bits.
		/// </summary>
		public int PayloadType { get; set; }

		/// <summary>
		/// 16 bits.
		/// </summary>
		public int SequenceNumber { get; set; }

		/// <summary>
		/// 32 bits, unsigned.
		/// </summary>
		public long Timestamp { get; set; }

		/// <summary>
		/// The SSRC, 32 bits, unsigned.
		/// </summary>
		public long SynchronizationSource { get; set; }

		/// <summary>
		/// The CSRCs, never null (null sets none).
		/// </summary>
		public long[] ContributingSources {
			get { return _ContributingSources; }
			set { _ContributingSources = value ?? new long[0]; }
		}

		/// <summary>
		/// 12 bytes plus 4 for each CSRC.
		/// </summary>
		public int CalculateHeaderLength() {
			return 12 + 4 * _ContributingSources.Length;
		}

		/// <summary>
		/// Writes CalculateHeaderLength() bytes at offset. Throws for more than 15 CSRCs.
		/// </summary>
		public void WriteTo(DataBuffer buffer, int offset) {
			var csrcCount = _ContributingSources.Length;
			if (csrcCount > 15) {
				throw new InvalidOperationException("An RTP header holds at most 15 CSRCs.");
			}
			buffer.Write8((2 << 6) | csrcCount, offset);
			buffer.Write8((Marker ? 0x80 : 0) | (PayloadType & 0x7F), offset + 1);
			buffer.Write16(SequenceNumber, offset + 2);
			buffer.Write32(Timestamp, offset + 4);
			buffer.Write32(SynchronizationSource, offset + 8);
			for (var i = 0; i < csrcCount; i++) {
				buffer.Write32(_ContributingSources[i], offset + 12 + 4 * i);
			}
		}

		/// <summary>
		/// Reads the header at offset; null if the buffer is too short, the version is not 2 or
		/// the padding or extension bit is set.
		/// </summary>
		public static RtpPacketHeader ReadFrom(DataBuffer buffer, int offset) {
			if (offset < 0 || buffer.Length - offset < 12) {
				return null;
			}
			var first = buffer.Read8(offset);
			var csrcCount = first & 0x0F;
			if ((first >> 6) != 2 || (first & 0x30) != 0 || buffer.Length - offset < 12 + 4 * csrcCount) {
				return null;
			}
			var second = buffer.Read8(offset + 1);
			var header = new RtpPacketHeader {
				Marker = (second & 0x80) != 0,
				PayloadType = second & 0x7F,
				SequenceNumber = buffer.Read16(offset + 2),
				Timestamp = buffer.Read32(offset + 4),
				SynchronizationSource = buffer.Read32(offset + 8),
				ContributingSources = new long[csrcCount]
			};
			for (var i = 0; i < csrcCount; i++) {
				header._ContributingSources[i] = buffer.Read32(offset + 12 + 4 * i);
			}
			return header;
		}
	}
}
