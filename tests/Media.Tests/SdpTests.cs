/*
 * Tests that SDP text parses into a message whose sections and attributes can be read, edited and
 * written back, that the data-channel section manager creates and accepts SCTP sections in the
 * newer and the legacy form, and that the hex dump writes SIP, RTP and RTCP traffic as timestamped
 * text entries. The shared Offer feeds parsing, editing and the dump. Requirements and Process
 * build DTLS-aware requirements and run one section through a manager, where a null result means
 * the section was accepted.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;

namespace VALMEBEX.LiveSwitch.Tests {
	public class SdpTests {
		/// <summary>
		/// Appends CRLF after every line, including the last, so results compare directly with what
		/// the writer produces; for example Sdp("v=0", "s=-") gives "v=0\r\ns=-\r\n".
		/// </summary>
		private static string Sdp(params string[] lines) {
			return string.Join("", lines.Select(l => l + "\r\n"));
		}

		/// <summary>
		/// The session level carries sendrecv and a fingerprint. Audio has its own IPv6 connection,
		/// rtcp, candidate, a recvonly override, two rtpmaps, fmtp, ptime and crypto. Video has a
		/// muted flag and no direction, and the application section uses the sctp-port form.
		/// </summary>
		private static readonly string Offer = Sdp(
			"v=0", "o=- 4611731400430051336 2 IN IP4 192.0.2.10", "s=-", "c=IN IP4 192.0.2.10", "t=0 0",
			"a=group:BUNDLE 0 1 2", "a=fingerprint:sha-256 AB:CD:EF", "a=sendrecv",
			"m=audio 49170 RTP/SAVPF 111 0", "i=voice", "c=IN IP6 2001:db8::1", "b=AS:64",
			"a=rtcp:49171 IN IP6 2001:db8::1", "a=candidate:1 1 udp 2122260223 192.0.2.10 49170 typ host generation 0",
			"a=recvonly", "a=rtpmap:111 opus/48000/2", "a=fmtp:111 minptime=10;useinbandfec=1", "a=rtpmap:0 PCMU/8000",
			"a=ptime:20", "a=crypto:1 AES_CM_128_HMAC_SHA1_80 inline:PS1uQCVeeCFCanVmcjkpPywjNWhcYD0mXXtxaVBR|2^20|1:32",
			"m=video 49172 RTP/AVPF 96", "a=rtpmap:96 VP8/90000", "a=muted:true",
			"m=application 49174 UDP/DTLS/SCTP webrtc-datachannel", "a=sctp-port:5000", "a=max-message-size:262144");

		[Fact]
		public void OfferWithAudioVideoAndDataParsesAndWritesBackLineForLine() {
			var message = LiveSwitch.Sdp.Message.Parse(Offer);

			// Exact round trip: every line keeps its order, including lines such as i= and b= that
			// the other assertions never read.
			Assert.Equal(Offer, message.ToString());
			Assert.Equal("4611731400430051336", message.Origin.SessionId);
			Assert.Equal(2, message.Origin.SessionVersion);
			Assert.Equal(StreamDirection.SendReceive, message.GetSessionLevelDirection());
			// The first session attribute, the BUNDLE group, is kept as a generic attribute.
			Assert.IsType<LiveSwitch.Sdp.GenericAttribute>(message.SessionAttributes[0]);

			var audio = message.MediaDescriptions[0];
			Assert.Equal("audio", audio.Media.MediaType);
			Assert.Equal(49170, audio.Media.TransportPort);
			Assert.Equal("111 0", audio.Media.FormatDescription);
			// The audio section's own IPv6 c= line is reported, not the session's IPv4 one.
			Assert.Equal("2001:db8::1", audio.ConnectionData.ConnectionAddress);
			Assert.Equal(StreamDirection.ReceiveOnly, audio.StreamDirection);
			// The codec name matches without regard to case, since "OPUS" finds the "opus" entry.
			Assert.Equal(111, audio.GetRtpMapAttribute("OPUS", 48000, "2").PayloadType);
			Assert.Equal(0, audio.GetRtpMapAttribute("PCMU", 8000, null).PayloadType);
			// A null channel count does not match an entry that lists "2", while PCMU, which has
			// no channel field, matches null.
			Assert.Null(audio.GetRtpMapAttribute("opus", 48000, null));
			Assert.Equal(20, audio.GetPacketTimeAttribute().PacketTime);
			var rtcp = audio.MediaAttributes.OfType<LiveSwitch.Sdp.Rtcp.Attribute>().Single();
			Assert.Equal(49171, rtcp.Port);
			var candidate = audio.MediaAttributes.OfType<LiveSwitch.Sdp.Ice.CandidateAttribute>().Single();
			// The trailing "generation 0" survives as the candidate's extensions.
			Assert.Equal("192.0.2.10 49170 host generation 0", $"{candidate.ConnectionAddress} {candidate.Port} {candidate.CandidateType} {candidate.Extensions}");
			Assert.Equal("AES_CM_128_HMAC_SHA1_80", audio.MediaAttributes.OfType<LiveSwitch.Sdp.CryptoAttribute>().Single().CryptoSuite);

			var video = message.MediaDescriptions[1];
			// With no direction line of its own the section reports Unset, even though the session
			// says sendrecv.
			Assert.Equal(StreamDirection.Unset, video.StreamDirection);
			Assert.True(video.IsMuted);

			var data = message.MediaDescriptions[2];
			Assert.Equal(5000, data.SctpPortAttribute.Port);
			Assert.Equal(262144, data.SctpMaxMessageSizeAttribute.MaxMessageSize);
			Assert.Null(data.SctpMapAttribute);
		}

		[Fact]
		public void FormatParametersAreEditedInPlaceOrAddedAndBadLinesThrow() {
			// LF-only input parses, yet output still uses CRLF, as the assertions below show.
			var message = LiveSwitch.Sdp.Message.Parse(Offer.Replace("\r\n", "\n"));
			var audio = message.MediaDescriptions[0];
			// An existing key is changed where it stands, a new key is appended after ';', and a
			// payload type without fmtp gets a new line.
			audio.SetFormatParameterValue(111, "useinbandfec", "0");
			audio.SetFormatParameterValue(111, "stereo", "1");
			audio.SetFormatParameterValue(0, "x", "y");

			var text = message.ToString();
			Assert.Contains("a=fmtp:111 minptime=10;useinbandfec=0;stereo=1\r\na=rtpmap:0", text);
			// The new a=fmtp:0 line lands at the end of the audio section, after crypto and just
			// before m=video.
			Assert.EndsWith("a=fmtp:0 x=y\r\nm=video 49172 RTP/AVPF 96\r\n", text.Substring(0, text.IndexOf("a=rtpmap:96")));
			// A line not in the "x=value" form makes parsing throw.
			Assert.Throws<FormatException>(() => LiveSwitch.Sdp.Message.Parse("v=0\r\nnot sdp\r\n"));
		}

		[Fact]
		public void MutedAttributeAndAddressTypes() {
			var media = LiveSwitch.Sdp.Message.Parse(Sdp("v=0", "m=audio 9 RTP/AVPF 0", "a=muted:TRUE")).MediaDescriptions[0];
			// The muted check is case-sensitive, so "TRUE" does not count.
			Assert.False(media.IsMuted);
			media.IsMuted = true;
			// Setting true leaves one lowercase "a=muted:true" line. A section's ToString has no
			// v= line.
			Assert.Equal(Sdp("m=audio 9 RTP/AVPF 0", "a=muted:true"), media.ToString());
			// Prefixing "v=0" is enough for the written section to parse again.
			Assert.True(LiveSwitch.Sdp.Message.Parse(Sdp("v=0") + media).MediaDescriptions[0].IsMuted);
			media.IsMuted = false;
			// Setting false removes the muted line entirely.
			Assert.Equal(Sdp("m=audio 9 RTP/AVPF 0"), media.ToString());

			Assert.Equal("IP4", LiveSwitch.Sdp.AddressType.GetAddressTypeForAddress("192.0.2.1"));
			Assert.Equal("IP6", LiveSwitch.Sdp.AddressType.GetAddressTypeForAddress("2001:db8::1"));
			// A host name is neither type and throws exactly Exception.
			Assert.Throws<Exception>(() => LiveSwitch.Sdp.AddressType.GetAddressTypeForAddress("example.com"));
		}

		/// <summary>
		/// With dtls false the DTLS parameters are null, which is the case creation refuses below.
		/// </summary>
		private static DataStreamMediaDescriptionRequirements Requirements(bool dtls) {
			return new DataStreamMediaDescriptionRequirements {
				SctpPort = 5000, MaxMessageSize = 262144,
				DtlsParameters = dtls ? new DtlsParameters { FingerprintAlgorithm = "sha-256", Fingerprint = "AB:CD", Setup = "actpass" } : null
			};
		}

		/// <summary>
		/// A session-level fingerprint is added, so a section without its own still passes the
		/// encryption check. The section is always index 0.
		/// </summary>
		private static Error Process(DataStreamMediaDescriptionManager manager, string section, bool isLocal = false, bool isOffer = true) {
			var message = LiveSwitch.Sdp.Message.Parse(Sdp("v=0", "a=fingerprint:sha-256 AB:CD") + section);
			return manager.ProcessSdpMediaDescription(Requirements(true), message, 0, isLocal, false, isOffer);
		}

		[Fact]
		public void DataSectionIsCreatedInNewAndLegacyFormat() {
			var manager = new DataStreamMediaDescriptionManager();
			var created = manager.CreateSdpMediaDescription(Requirements(true), null, true, false).ToString();
			// Order of created lines: m line on port 9, fingerprint, setup, sctp-port, sendrecv,
			// max-message-size.
			Assert.Equal(Sdp("m=application 9 UDP/DTLS/SCTP webrtc-datachannel", "a=fingerprint:sha-256 AB:CD", "a=setup:actpass",
				"a=sctp-port:5000", "a=sendrecv", "a=max-message-size:262144"), created);

			// The created section is also what the other side reads: it passes processing.
			var peer = new DataStreamMediaDescriptionManager();
			// The peer reads this as a remote offer and takes 5000 from its sctp-port.
			Assert.Null(peer.ProcessSdpMediaDescription(Requirements(true), LiveSwitch.Sdp.Message.Parse(Sdp("v=0") + created), 0, false, false, true));
			Assert.Equal(5000, peer.SctpPort);

			// A remote offer in the legacy format switches this side's sections to it.
			Assert.Null(Process(manager, Sdp("m=application 9 DTLS/SCTP 5001", "a=sctpmap:5001 webrtc-datachannel 1024")));
			Assert.True(manager.LegacySignallingFormat);
			// Created sections now put the local port 5000 in the m line and use sctpmap instead
			// of sctp-port, still followed by sendrecv and max-message-size.
			Assert.Equal(Sdp("m=application 9 DTLS/SCTP 5000", "a=fingerprint:sha-256 AB:CD", "a=setup:actpass",
				"a=sctpmap:5000 webrtc-datachannel 256", "a=sendrecv", "a=max-message-size:262144"),
				manager.CreateSdpMediaDescription(Requirements(true), null, false, false).ToString());

			// Creating a section without DTLS parameters throws.
			Assert.Throws<Exception>(() => manager.CreateSdpMediaDescription(Requirements(false), null, true, false));
		}

		/// <summary>
		/// Row one: sctp-port wins over sctpmap, and without max-message-size the size is 64000.
		/// Row two: a size of 0 gives Unset, and with no port the preset 1234 stays. Row three: a
		/// legacy answer takes 7000 and gives -1. Row four: a local legacy offer takes 1000.
		/// Neither of the last two switches to the legacy format.
		/// </summary>
		[Theory]
		[InlineData("UDP/DTLS/SCTP webrtc-datachannel\r\na=sctp-port:6000\r\na=sctpmap:7000 webrtc-datachannel 1024", false, true, 6000, 64000, false)]
		[InlineData("UDP/DTLS/SCTP webrtc-datachannel\r\na=max-message-size:0", false, true, 1234, Sctp.Transport.Unset, false)]
		[InlineData("DTLS/SCTP 7000\r\na=sctpmap:7000 webrtc-datachannel 1024", false, false, 7000, -1, false)]
		[InlineData("DTLS/SCTP 7000\r\na=sctpmap:7000 webrtc-datachannel 1024\r\na=max-message-size:1000", true, true, 7000, 1000, false)]
		public void RemoteDataSectionFollowsSctpRules(string rest, bool isLocal, bool isOffer, int port, long maxMessageSize, bool legacy) {
			// The preset port shows what remains when a section names none.
			var manager = new DataStreamMediaDescriptionManager { SctpPort = 1234 };
			Assert.Null(Process(manager, "m=application 9 " + rest + "\r\n", isLocal, isOffer));
			Assert.Equal(port, manager.SctpPort);
			Assert.Equal(maxMessageSize, manager.MaxMessageSize);
			Assert.Equal(legacy, manager.LegacySignallingFormat);
		}

		[Fact]
		public void RemoteDataSectionWithOtherDirectionOrNoDtlsIsRefused() {
			var manager = new DataStreamMediaDescriptionManager();
			// A remote recvonly data section is refused.
			Assert.Equal(ErrorCode.StreamDirectionMismatch, Process(manager, Sdp("m=application 9 UDP/DTLS/SCTP webrtc-datachannel", "a=recvonly")).Code);
			// A session-level sendonly applies to a section without its own direction and is
			// refused too.
			var sessionSendOnly = LiveSwitch.Sdp.Message.Parse(Sdp("v=0", "a=sendonly", "m=application 9 UDP/DTLS/SCTP webrtc-datachannel", "a=fingerprint:sha-256 AB"));
			Assert.Equal(ErrorCode.StreamDirectionMismatch, manager.ProcessSdpMediaDescription(Requirements(true), sessionSendOnly, 0, false, false, true).Code);
			// Built without Process, so no fingerprint exists at either level.
			var noDtls = LiveSwitch.Sdp.Message.Parse(Sdp("v=0", "m=application 9 UDP/DTLS/SCTP webrtc-datachannel"));
			Assert.Equal(ErrorCode.StreamEncryptionMismatch, manager.ProcessSdpMediaDescription(Requirements(true), noDtls, 0, false, false, true).Code);
		}

		/// <summary>
		/// Drops an entry's first line (its timestamp), skips blank lines, and drops the leading
		/// offset token of each row before reading hex bytes, so "000000 45 00" gives {0x45, 0x00}.
		/// </summary>
		private static byte[] Bytes(string entry) {
			return entry.Split('\n').Skip(1).Where(l => l.Length > 0)
				.SelectMany(l => l.Split(' ').Skip(1).Select(h => Convert.ToByte(h, 16))).ToArray();
		}

		[Fact]
		public void HexDumpWritesSipRtpAndRtcpPacketsInText2pcapForm() {
			var path = Path.GetTempFileName();
			var dump = new HexDump(path);
			var rtp = new RtpPacketHeader { PayloadType = 111, SequenceNumber = 7, Timestamp = 960, SynchronizationSource = 0x01020304 };
			var rtcp = new Rtcp.Packet(DataBuffer.Wrap(new byte[] { 0x80, 0xC8, 0, 1, 1, 2, 3, 4 }));
			Assert.True(dump.WriteOffer(true, 1000, LiveSwitch.Sdp.Message.Parse(Offer)));
			Assert.True(dump.WriteAnswer(false, 2000, LiveSwitch.Sdp.Message.Parse(Offer)));
			Assert.True(dump.WriteRtp(true, 10002000, rtp, DataBuffer.Wrap(new byte[] { 0xAA, 0xBB }), "2001:db8::1", "2001:db8::2", 5004, 5006));
			Assert.True(dump.WriteRtcp(false, 10003000, new[] { rtcp, rtcp }));
			Assert.True(dump.WriteBye(true, 10004000));
			Assert.True(dump.Close());
			// Once closed, writes report false.
			Assert.False(dump.WriteRtp(true, 10005000, rtp, DataBuffer.Wrap(new byte[] { 0xAA })));

			var text = File.ReadAllText(path);
			File.Delete(path);
			// offer, answer, ack, rtp, rtcp, bye, ok
			Assert.Equal("OIOOIOI", string.Concat(System.Text.RegularExpressions.Regex.Matches(text, "^[OI]  ", System.Text.RegularExpressions.RegexOptions.Multiline).Cast<System.Text.RegularExpressions.Match>().Select(m => m.Value[0])));
			// The first piece still starts with its marker, which is why it is cut with
			// Substring(3) below.
			var entries = text.Split(new[] { "\nO  ", "\nI  " }, StringSplitOptions.None);
			// The first 27 characters of an entry are its timestamp, and the ACK and RTP entries
			// are exactly one second apart.
			Assert.Equal(1, (DateTime.Parse(entries[3].Substring(0, 27)) - DateTime.Parse(entries[2].Substring(0, 27))).TotalSeconds);
			Assert.Matches("^[0-9-]+T[0-9:.]+Z\n000000 45 00 ", entries[0].Substring(3));
			// Each row holds 16 bytes, so the second row's offset is 000010.
			Assert.Contains("\n000010 ", entries[0]);

			var packets = entries.Select(Bytes).ToArray();
			// Every IPv4 packet's total length matches its size, its protocol is 17 (UDP), and the
			// UDP length equals the size minus the 20-byte IP header.
			foreach (var p in packets.Where(p => p[0] == 0x45)) {
				Assert.Equal(p.Length, (p[2] << 8) | p[3]);
				Assert.Equal(17, p[9]);
				Assert.Equal(p.Length - 20, (p[24] << 8) | p[25]);
			}
			// Offer: 127.0.0.1:1000 -> 127.0.0.2:2000, SDP rewritten to that flow.
			Assert.Equal(new byte[] { 127, 0, 0, 1, 127, 0, 0, 2, 0x03, 0xE8, 0x07, 0xD0 }, packets[0].Skip(12).Take(12));
			// The SIP text starts at byte 28, after the 20 IP bytes and 8 UDP bytes.
			var offer = Encoding.UTF8.GetString(packets[0], 28, packets[0].Length - 28);
			Assert.StartsWith("INVITE sip:remote@127.0.0.2:2000 SIP/2.0\n", offer);
			Assert.Contains("o=- 4611731400430051336 2 IN IP4 127.0.0.1\r\n", offer);
			// The port, connection and rtcp address are rewritten to the loopback flow, and
			// RTP/SAVPF becomes RTP/AVPF.
			Assert.Contains("m=audio 1000 RTP/AVPF 111 0\r\ni=voice\r\nc=IN IP4 127.0.0.1\r\nb=AS:64\r\na=rtcp:1000 IN IP4 127.0.0.1\r\na=recvonly", offer);
			Assert.DoesNotContain("fingerprint", offer);
			Assert.DoesNotContain("candidate", offer);
			Assert.DoesNotContain("crypto", offer);
			Assert.StartsWith("SIP/2.0 200 OK", Encoding.UTF8.GetString(packets[1], 28, 14));
			Assert.StartsWith("ACK sip:remote@127.0.0.2:2000", Encoding.UTF8.GetString(packets[2], 28, 29));

			// RTP over IPv6: 40-byte header, payload length, next header UDP, addresses, then header + payload.
			var v6 = packets[3];
			// The IPv6 payload length excludes the 40-byte header, and next header 17 means UDP.
			Assert.Equal(0x60, v6[0]);
			Assert.Equal(v6.Length - 40, (v6[4] << 8) | v6[5]);
			Assert.Equal(17, v6[6]);
			// Bytes 24 to 39 hold the second address given, the destination.
			Assert.Equal(System.Net.IPAddress.Parse("2001:db8::2").GetAddressBytes(), v6.Skip(24).Take(16));
			// Ports 5004 and 5006, then length 0x16 = 22, which is 8 UDP bytes plus a 12-byte RTP
			// header plus 2 payload bytes. The checksum at bytes 46 to 47 is skipped.
			Assert.Equal("138c138e0016", BitConverter.ToString(v6, 40, 6).Replace("-", "").ToLower());
			// Payload type 111 (0x6f), sequence 7, timestamp 960 (0x3c0), SSRC 01020304, then
			// payload aabb.
			Assert.Equal("806f0007000003c001020304aabb", BitConverter.ToString(v6, 48).Replace("-", "").ToLower());
			// Both RTCP packets share one UDP payload, back to back.
			Assert.Equal(new byte[] { 0x80, 0xC8, 0, 1, 1, 2, 3, 4, 0x80, 0xC8, 0, 1, 1, 2, 3, 4 }, packets[4].Skip(28));
			Assert.StartsWith("BYE sip:remote@", Encoding.UTF8.GetString(packets[5], 28, 15));
		}
	}
}
