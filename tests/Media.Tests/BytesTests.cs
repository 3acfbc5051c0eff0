/*
 * Checks byte-level encoders against fixed vectors: STUN ALTERNATE-SERVER attributes and attribute
 * padding, AES counter-mode keystreams, RTP header round trips and DataBuffer byte order. Each
 * test builds a DataBuffer over a plain array, writes or generates into it, then compares the hex
 * dump or reads the value back. Hex turns expected byte strings into arrays and is shared by
 * several tests.
 */
using System;
using VALMEBEX.LiveSwitch.Aes;
using VALMEBEX.LiveSwitch.Stun;
using Xunit;

namespace VALMEBEX.LiveSwitch.Tests {
	public class BytesTests {
		/// <summary>
		/// Takes two hex digits per byte, so an odd-length string loses its last digit; "0102"
		/// gives { 1, 2 }.
		/// </summary>
		private static byte[] Hex(string hex) {
			var bytes = new byte[hex.Length / 2];
			for (var i = 0; i < bytes.Length; i++) {
				bytes[i] = Convert.ToByte(hex.Substring(2 * i, 2), 16);
			}
			return bytes;
		}

		// RFC 5389 15.1/15.11: type 0x8023, length, 0, family, port, address.
		[Theory]
		[InlineData("192.0.2.1", 3478, "80230008" + "00010d96" + "c0000201")]
		[InlineData("2001:db8::1", 3478, "80230014" + "00020d96" + "20010db8000000000000000000000001")]
		public void AlternateServerWritesRfcBytesAndReadsBack(string ipAddress, int port, string expected) {
			var attribute = new AlternateServerAttribute(ipAddress, port);
			// Sized by CalculateLength, so the next assert also proves WriteTo writes exactly that
			// many bytes.
			var buffer = DataBuffer.Wrap(new byte[attribute.CalculateLength()]);

			Assert.Equal(buffer.Length, attribute.WriteTo(buffer, 0));
			Assert.Equal(expected, buffer.ToHexString());

			// Reading the written bytes back must give the same subclass, address text and port.
			var read = Assert.IsType<AlternateServerAttribute>(Stun.Attribute.ReadFrom(buffer, 0));
			Assert.Equal(ipAddress, read.IPAddress);
			Assert.Equal(port, read.Port);
		}

		[Fact]
		public void AlternateServerWithUnknownFamilyReadsNull() {
			// The family field here is 3, matching neither the 1 nor the 2 used in the theory
			// above, so ReadFrom yields null instead of an attribute.
			Assert.Null(Stun.Attribute.ReadFrom(DataBuffer.Wrap(Hex("80230008" + "00030d96" + "c0000201")), 0));
		}

		/// <summary>
		/// A 5-byte value, not a multiple of four, to show how padding is written.
		/// </summary>
		private class FiveByteAttribute : Stun.Attribute {
			public override int TypeValue { get { return 0x8022; } }
			protected override int GetValueLength() { return 5; }
			protected override void WriteValueTo(DataBuffer buffer, int offset) {
				buffer.WriteBytes(Hex("0102030405"), offset);
			}
		}

		[Fact]
		public void AttributeLengthLeavesOutPaddingToFourBytes() {
			// Starts as all 0xff so the assert can tell written zero padding from untouched bytes.
			var buffer = DataBuffer.Wrap(Hex("ffffffffffffffffffffffffffff"));

			// A 4-byte header plus the value padded from 5 to 8 bytes gives 12 written, while the
			// length field still says 5; the last two bytes stay ff.
			Assert.Equal(12, new FiveByteAttribute().WriteTo(buffer, 0));
			Assert.Equal("80220005" + "0102030405000000" + "ffff", buffer.ToHexString());
		}

		// RFC 3711 appendix B.2.
		[Fact]
		public void CounterModeKeystreamMatchesRfc3711() {
			var context = new CounterContext(DataBuffer.Wrap(Hex("2B7E151628AED2A6ABF7158809CF4F3C")));
			// The counter array is advanced in place, once per 16-byte block.
			var counter = Hex("F0F1F2F3F4F5F6F7F8F9FAFBFCFD0000");
			var keystream = DataBuffer.Wrap(new byte[48]);

			// 48 bytes is three blocks, so the low bytes go 0000, 0001, 0002 and end at 0003.
			Assert.True(context.GenerateKeystream(keystream, 48, counter));
			Assert.Equal("e03ead0935c95e80e166b16dd92b4eb4" + "d23513162b02d0f72a43a2fe4a5f97ab" + "41e95b3bb0a2e8dd477901e4fca894c0", keystream.ToHexString());
			Assert.Equal(Hex("F0F1F2F3F4F5F6F7F8F9FAFBFCFD0003"), counter);
			context.Clear();

			// AES-256, NIST SP 800-38A F.5.5: the first counter block.
			var aes256 = new CounterContext(DataBuffer.Wrap(Hex("603DEB1015CA71BE2B73AEF0857D77811F352C073B6108D72D9810A30914DFF4")));
			var block = DataBuffer.Wrap(new byte[16]);
			Assert.True(aes256.GenerateKeystream(block, 16, Hex("F0F1F2F3F4F5F6F7F8F9FAFBFCFDFEFF")));
			Assert.Equal("0bdf7df1591716335e9a8b15c860c502", block.ToHexString());
		}

		[Fact]
		public void CounterLowSixteenBitsWrapWithoutCarry() {
			var context = new CounterContext(DataBuffer.Wrap(Hex("2B7E151628AED2A6ABF7158809CF4F3C")));
			// The low 16 bits start at FFFF so the second block's counter wraps to 0000.
			var counter = Hex("F0F1F2F3F4F5F6F7F8F9FAFBFCFDFFFF");
			var keystream = DataBuffer.Wrap(new byte[32]);

			Assert.True(context.GenerateKeystream(keystream, 32, counter));
			// The second block is the one for ...FCFD0000, the first block of the RFC's keystream.
			Assert.Equal("e03ead0935c95e80e166b16dd92b4eb4", keystream.ToHexString().Substring(32));
			// After two blocks the low bytes are 0001 and the FCFD above them is unchanged: the
			// wrap does not carry into the upper bytes.
			Assert.Equal(Hex("F0F1F2F3F4F5F6F7F8F9FAFBFCFD0001"), counter);
			context.Clear();
		}

		[Theory]
		[InlineData(new long[0])]
		[InlineData(new long[] { 1, 0xFFFFFFFFL, 0x12345678 })]
		public void RtpHeaderRoundTrips(long[] csrcs) {
			// SequenceNumber 65535, and timestamp and SSRC values with the top bit set, exercise
			// the unsigned top end of each field.
			var header = new RtpPacketHeader {
				Marker = true,
				PayloadType = 111,
				SequenceNumber = 65535,
				Timestamp = 0xFEDCBA98L,
				SynchronizationSource = 0x89ABCDEFL,
				ContributingSources = csrcs
			};
			var buffer = DataBuffer.Wrap(new byte[2 + header.CalculateHeaderLength()]);
			// Writing at offset 2 checks that the header honours its offset; the two leading bytes
			// stay spare.
			header.WriteTo(buffer, 2);

			// 12 fixed bytes plus 4 per CSRC: 12 for the empty case, 24 for three.
			Assert.Equal(12 + 4 * csrcs.Length, header.CalculateHeaderLength());
			// The first byte holds version 2 in its top two bits (0x80) and the CSRC count in its
			// low bits, with padding and extension clear.
			Assert.Equal(0x80 | csrcs.Length, buffer.Read8(2));
			var read = RtpPacketHeader.ReadFrom(buffer, 2);
			Assert.True(read.Marker);
			Assert.Equal(111, read.PayloadType);
			Assert.Equal(65535, read.SequenceNumber);
			Assert.Equal(0xFEDCBA98L, read.Timestamp);
			Assert.Equal(0x89ABCDEFL, read.SynchronizationSource);
			Assert.Equal(csrcs, read.ContributingSources);
		}

		[Fact]
		public void DataBufferIsBigEndianUnlessLittleEndian() {
			var buffer = DataBuffer.Wrap(new byte[7]);
			// Big-endian by default: 0x0102 lands as 01 02.
			buffer.Write16(0x0102, 0);
			// Together with the next write, this puts 4 in the high nibble and 5 in the low nibble
			// of byte 6, making 0x45.
			buffer.Write4(4, 6, 0);
			buffer.Write4(5, 6, 4);
			buffer.LittleEndian = true;
			// Once LittleEndian is set, 0x0A0B0C0D is stored as 0d 0c 0b 0a in bytes 2 to 5, and
			// later reads use the same order.
			buffer.Write32(0x0A0B0C0D, 2);

			Assert.Equal("01020d0c0b0a45", buffer.ToHexString());
			// Read little-endian, bytes 01 02 give 0x0201.
			Assert.Equal(0x0201, buffer.Read16(0));
			// A 16-bit read at 6 would need byte 7 of a 7-byte buffer, so it throws.
			Assert.Throws<ArgumentOutOfRangeException>(() => buffer.Read16(6));
		}
	}
}
