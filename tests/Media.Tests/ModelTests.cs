/*
 * Tests cover the signalling model: Message factories, ToJson caching and Clone, descriptor and
 * report round trips, the derived connection directions, media config rules and the JsonSerializer
 * helpers. Most checks serialize with ToJson, read back with FromJson and compare the JSON
 * strings, so a field that fails to round trip shows up as a string mismatch. The report tests
 * build stats snapshots and check which counters a report keeps and which come out null when a
 * counter is zero or unchanged.
 */
using System;
using System.Linq;
using System.Reflection;
using Xunit;

namespace VALMEBEX.LiveSwitch.Tests {
	public class MessageTests {
		/// <summary>
		/// Supplies one argument for each Create parameter type. Strings carry the parameter index,
		/// so each one is distinct and can be searched for in the JSON. An unlisted type throws
		/// NotSupportedException with the type's name, so a factory that gains a new parameter type
		/// fails this test until a case is added here.
		/// </summary>
		private static object Argument(Type type, int i) {
			if (type == typeof(string)) return "v" + i;
			if (type == typeof(string[])) return new[] { "r" + i };
			if (type == typeof(long[])) return new long[] { 11, 12 };
			if (type == typeof(ChannelReport)) return new ChannelReport { Id = "c" + i, MessagesSent = 3 };
			if (type == typeof(ChannelReport[])) return new[] { new ChannelReport { Id = "c" + i } };
			if (type == typeof(BitrateRequest)) return new BitrateRequest { SynchronizationSource = 7, Bitrate = 500 };
			if (type == typeof(BitrateRequest[])) return new[] { new BitrateRequest { Bitrate = 501 } };
			if (type == typeof(BitrateNotification)) return new BitrateNotification { Bitrate = 502 };
			if (type == typeof(BitrateNotification[])) return new[] { new BitrateNotification { Bitrate = 503 } };
			if (type == typeof(Dtmf.Tone[])) return new[] { new Dtmf.Tone("5", 100) };
			throw new NotSupportedException(type.Name);
		}

		[Fact]
		public void EveryCreateMethodGivesItsTypeAndFieldsAndRoundTrips() {
			var creates = typeof(Message).GetMethods(BindingFlags.Public | BindingFlags.Static).Where(m => m.Name.StartsWith("Create")).ToList();
			// More than 30 factories must be found, so a reflection filter that matches nothing
			// cannot pass.
			Assert.True(creates.Count > 30);
			foreach (var create in creates) {
				var args = create.GetParameters().Select((p, i) => Argument(p.ParameterType, i)).ToArray();
				var message = (Message)create.Invoke(null, args);
				// Strips the 6-letter Create prefix and the 7-letter Message suffix (6 + 7 = 13),
				// then drops the topology words; CreatePeerOfferMessage becomes Offer.
				var typeName = create.Name.Substring(6, create.Name.Length - 13).Replace("Peer", "").Replace("Sfu", "").Replace("Mcu", "");
				// The stripped name must be a static property of MessageType; otherwise
				// GetProperty returns null and the test fails on GetValue.
				var expected = (string)typeof(MessageType).GetProperty(typeName).GetValue(null);
				Assert.Equal(expected, message.Type);
				Assert.Equal(Build.Version, message.ApiVersion);
				var json = message.ToJson();
				foreach (var s in args.OfType<string>()) {
					Assert.Contains(s, json);
				}
				// Parsing the JSON and writing it again must give the identical string.
				Assert.Equal(json, Message.FromJson(json).ToJson());
			}
		}

		[Fact]
		public void JsonIsCachedUntilAFieldReallyChanges() {
			var message = Message.CreateRegisterMessage("a", "u", null, "d", null, "c", null, new[] { "x", "y" }, null, "t");
			var json = message.ToJson();
			message.UserId = "u";
			message.ClientRoles = new[] { "x", "y" };
			// Assigning values equal to the current ones, including a new array with the same
			// elements, keeps the same cached string instance.
			Assert.Same(json, message.ToJson());
			message.ClientRoles = new[] { "x", "z" };
			Assert.Contains("\"z\"", message.ToJson());
			json = message.ToJson();
			message.ChannelReports = new[] { new ChannelReport { Id = "1", MessagesSent = 2 } };
			json = message.ToJson();
			// A fresh report array with equal contents also keeps the cache, so reports are
			// compared by content and not by reference.
			message.ChannelReports = new[] { new ChannelReport { Id = "1", MessagesSent = 2 } };
			Assert.Same(json, message.ToJson());
			message.Timestamp = 5;
			Assert.NotSame(json, message.ToJson());
			Assert.Equal(5, Message.FromJson(message.ToJson()).Timestamp);
			// FromJson does not supply an API version when the JSON has none.
			Assert.Null(Message.FromJson("{\"type\":\"join\"}").ApiVersion);
		}

		[Fact]
		public void CloneIsEqualAndIndependent() {
			var message = Message.CreatePeerOfferMessage("tag", "{\"sdp\":1}", "ru", "rd", "rc");
			message.ClientRoles = new[] { "admin" };
			var clone = message.Clone();
			Assert.Equal(message.ToJson(), clone.ToJson());
			// Changing the clone's array leaves the original's array unchanged, so Clone does not
			// share ClientRoles.
			clone.ClientRoles[0] = "guest";
			Assert.Equal("admin", message.ClientRoles[0]);
			// The payload round-trips as raw JSON text, not as a parsed object.
			Assert.Equal("{\"sdp\":1}", Message.FromJson(message.ToJson()).Payload);
		}
	}

	public class DescriptorTests {
		[Fact]
		public void ClientChannelAndApplicationDescriptorsRoundTrip() {
			var client = new ClientInfo("u", "ua", "d", "da", "id", "tag", new[] { "r" }, "eu") { CoreCount = 4, PhysicalMemory = 1L << 33 };
			var clientBack = ClientInfo.FromJson(client.ToJson());
			Assert.Equal(client.ToJson(), clientBack.ToJson());
			Assert.True(client.IsEquivalent(clientBack));
			Assert.False(client.IsEquivalent((ClientInfo)null));
			// Equivalence compares user, device and client ids, so a ConnectionInfo with the same
			// three ids matches.
			Assert.True(client.IsEquivalent(new ConnectionInfo("u", "d", "id", "conn", null, null, null, false, false, null, null, null, null, null)));
			Assert.False(client.IsEquivalent("u", "d", "other"));

			var claim = new ChannelClaim("ch") { DisablePeer = true, AudioReceiveWhitelist = new[] { "a" } };
			Assert.Equal(claim.ToJson(), ChannelClaim.FromJson(claim.ToJson()).ToJson());
			// A claim needs a channel id; null throws a plain Exception, the exact type that
			// Throws requires.
			Assert.Throws<Exception>(() => new ChannelClaim(null));

			var channel = new ChannelInfo { Id = "ch", ApplicationId = "app", Recording = true, Report = new ChannelReport { MessagesReceived = 9 } };
			var channelBack = ChannelInfo.FromJson(channel.ToJson());
			Assert.Equal(9, channelBack.Report.MessagesReceived);
			Assert.Equal(channel.ToJson(), channelBack.ToJson());

			Assert.True(ChannelConfig.FromJson(new ChannelConfig { Recording = false }.ToJson()).Recording == false);
			// Recording is nullable: an explicit false survives the round trip, while a missing
			// key reads as null.
			Assert.Null(ChannelConfig.FromJson("{}").Recording);
			Assert.Equal("app", ApplicationInfo.FromJson(new ApplicationInfo { Id = "app" }.ToJson()).Id);
			Assert.Equal("hi", MessageInfo.FromJson(new MessageInfo { Id = "m", Message = "hi" }.ToJson()).Message);
			Assert.Equal(200, WebhookInfo.FromJson(new WebhookInfo { Url = "http://localhost/", Result = 200 }.ToJson()).Result);
			Assert.Equal(new[] { 1, 2 }, NetworkInfo.FromJson(new NetworkInfo { IPAddresses = new[] { "127.0.0.1" }, Ports = new[] { 1, 2 } }.ToJson()).Ports);
			var nic = new NetworkInterfaceInfo { Type = "ethernet", IPAddress = "::1", AdapterSpeed = 1000 };
			Assert.Equal(nic.ToJson(), NetworkInterfaceInfo.FromJsonArray(NetworkInterfaceInfo.ToJsonArray(new[] { nic }))[0].ToJson());
			// The JSON literal null gives a null array, not an empty one.
			Assert.Null(NetworkInterfaceInfo.FromJsonArray("null"));
		}

		private class Mixer : MixerReport {
			public string Write() {
				// Wraps MixerReport's property hooks in JsonSerializer's object callbacks, so the
				// report can be written and read on its own.
				return JsonSerializer.SerializeObject(this, (m, d) => m.SerializeProperties(d));
			}

			public static Mixer Read(string json) {
				return JsonSerializer.DeserializeObject(json, () => new Mixer(), (m, k, v) => m.DeserializeProperties(k, v));
			}
		}

		[Fact]
		public void MixerReportReadsBackItsId() {
			var report = new Mixer { Id = "mix", OutputWidth = 640, InputFormat = new FormatInfo("opus", 48000, 2) };
			var back = Mixer.Read(report.Write());
			Assert.Equal("mix", back.Id);
			Assert.Equal(640, back.OutputWidth);
			// Formats are compared with IsEquivalent, because the read-back FormatInfo is a new
			// instance.
			Assert.True(back.InputFormat.IsEquivalent(report.InputFormat));
		}
	}

	public class ConnectionDescriptorTests {
		[Fact]
		public void ConnectionConfigKeepsDisabledFlagsInDirections() {
			var config = ConnectionConfig.FromJson("{}");
			// The direction is derived from the two disabled flags: neither set gives sendrecv,
			// local only gives recvonly, both give inactive, and remote only gives sendonly.
			Assert.Equal("sendrecv", config.AudioDirection);
			config.LocalAudioDisabled = true;
			Assert.Equal("recvonly", config.AudioDirection);
			config.RemoteAudioDisabled = true;
			Assert.Equal("inactive", config.AudioDirection);
			config.LocalAudioDisabled = false;
			Assert.Equal("sendonly", config.AudioDirection);
			config.RemoteVideoEncoding = new EncodingInfo { Bitrate = 300, RtpStreamId = "h" };
			var back = ConnectionConfig.FromJson(config.ToJson());
			Assert.True(back.RemoteAudioDisabled);
			Assert.False(back.LocalAudioDisabled);
			Assert.Equal("h", back.RemoteVideoEncoding.RtpStreamId);
		}

		[Fact]
		public void ConnectionInfoStreamsLegacyKeysAndFormats() {
			var opus = new FormatInfo("opus", 48000, 2);
			var info = new ConnectionInfo("u", "d", "c", "id", "t", "peer", "m", true, false, "sendonly", null, "sendrecv", new[] { opus }, null);
			Assert.True(info.HasAudio);
			Assert.False(info.HasVideo);
			Assert.True(info.LocalAudioMuted);
			Assert.Equal("sendonly", info.AudioDirection);
			info.AudioStream.ReceiveFormats = new[] { new FormatInfo("OPUS", 48000, 2), new FormatInfo("pcmu", 8000, 1) };
			// AudioFormats follows the stream's receive formats and lowercases codec names, so
			// OPUS comes back as opus.
			Assert.Equal(new[] { "opus", "pcmu" }, info.AudioFormats.Select(f => f.Name));

			var json = info.ToJson();
			Assert.Contains("\"audioDirection\":\"sendonly\"", json);
			var back = ConnectionInfo.FromJson(json);
			Assert.Equal("sendonly", back.AudioDirection);
			Assert.True(back.LocalAudioMuted);
			Assert.True(back.HasData);

			// Top-level legacy keys still load: a recvonly videoDirection sets LocalVideoDisabled.
			var legacy = ConnectionInfo.FromJson("{\"videoDirection\":\"recvonly\",\"localVideoMuted\":true}");
			Assert.True(legacy.LocalVideoDisabled);
			Assert.True(legacy.LocalVideoMuted);
			info.PopulateInfo(new ConnectionStats(), null, EventType.ConnectionUpdated);
			// After PopulateInfo with a ConnectionUpdated event, the JSON no longer carries
			// audioDirection.
			Assert.DoesNotContain("audioDirection", info.ToJson());
		}
	}

	public class ReportTests {
		/// <summary>
		/// Builds a send-only stream snapshot in which the frame count drives FramesSent, NackCount
		/// and BytesSent (frames * 100), with a separate control transport.
		/// </summary>
		private static MediaStreamStats StreamStats(long frames, bool muted) {
			var transport = new TransportStats { Id = "t1", BytesSent = frames * 100 };
			transport.RtcpTransport = new TransportStats { Id = "t2" };
			var track = new MediaTrackStats { Id = "track", FramesSent = frames, Muted = muted, SynchronizationSources = new long[] { 1234 } };
			return new MediaStreamStats {
				Id = "s", Transport = transport, Direction = StreamDirection.SendOnly,
				Senders = new[] { new MediaSenderStats { Id = "snd", NackCount = frames, Track = track } }
			};
		}

		[Fact]
		public void StatsBecomeDeltaReports() {
			var first = StreamStats(10, false);
			var second = StreamStats(25, false);
			var info = new MediaStreamInfo();
			// The current snapshot is passed first and the previous one second.
			info.PopulateInfos(second, first);
			Assert.Equal("t1", info.TransportId);
			Assert.Equal("t2", info.ControlTransportId);
			Assert.Equal(25, info.Sender.Report.NackCount);
			// The report holds the current total, 25, not the difference of 15 from the previous
			// snapshot.
			Assert.Equal(25, info.Sender.Track.Report.FramesSent);
			// Muted stayed false in both snapshots and FrameWidth was never set, so both come out
			// null.
			Assert.Null(info.Sender.Track.Muted);
			Assert.Null(info.Sender.Track.Report.FrameWidth);

			var unchanged = new MediaStreamInfo();
			unchanged.PopulateInfos(StreamStats(25, false), second);
			// Identical snapshots leave no sender data at all.
			Assert.Null(unchanged.Senders);

			var back = MediaStreamInfo.FromJson(info.ToJson());
			Assert.Equal(25, back.Sender.Track.Report.FramesSent);
			Assert.Equal(info.ToJson(), back.ToJson());
			Assert.Equal(StreamDirection.SendOnly, MediaStreamStats.FromJson(second.ToJson()).Direction);
		}

		[Fact]
		public void ConnectionInfoPopulatesOnlyForReportingEvents() {
			var stats = new ConnectionStats {
				AudioStreams = new[] { StreamStats(5, true) },
				DataStream = new DataStreamStats { Id = "ds", MessagesSent = 2, Transport = new TransportStats { Id = "t1", BytesSent = 50 } }
			};
			var info = new ConnectionInfo("u", "d", "c", "id", null, null, null, false, false, "sendrecv", null, "sendrecv", null, null);
			info.Transports = new[] { new TransportInfo { Id = "t1" } };
			info.PopulateInfo(stats, null, EventType.ConnectionConnected);
			// A connected event does not fill in stream statistics; only the stats event below
			// does.
			Assert.Null(info.AudioStream.Senders);
			info.PopulateInfo(stats, null, EventType.ConnectionStats);
			Assert.Equal(5, info.AudioStream.Sender.Track.Report.FramesSent);
			Assert.Equal(2, info.DataStream.Report.MessagesSent);
			// The data stream report carries counters, but the stream id from the stats is not
			// copied.
			Assert.Null(info.DataStream.Id);
			// Transport reports are matched to the stats transport by id t1.
			Assert.Equal(50, info.Transports[0].Report.BytesSent);
			Assert.Contains("\"framesSent\":5", ConnectionInfo.FromJson(info.ToJson()).ToJson());
			var noTransports = new ConnectionInfo("u", "d", "c", "id", null, null, null, false, false, "sendrecv", null, null, null, null);
			noTransports.PopulateInfo(stats, null, EventType.ConnectionStats);
			// Without transport entries the stream reports are still filled in.
			Assert.Equal(5, noTransports.AudioStream.Sender.Track.Report.FramesSent);
		}

		[Fact]
		public void ComponentReportsCountFromZeroOrFromThePreviousSnapshot() {
			// With no previous snapshot, counters count from zero, so BytesSent is 10; a zero
			// round-trip time comes out as null.
			var pair = new CandidatePairReport(new CandidatePairStats { BytesSent = 10, CurrentRoundTripTime = 0 }, null);
			Assert.Equal(10, pair.BytesSent);
			Assert.Null(pair.CurrentRoundTripTime);
			Assert.Equal(10, CandidatePairReport.FromJson(pair.ToJson()).BytesSent);
			var transport = new TransportReport(new TransportStats { BytesReceived = 1500 }, new TransportStats { BytesReceived = 1000 });
			Assert.Equal(1500, transport.BytesReceived);
			// BytesSent is zero in both snapshots and comes out null.
			Assert.Null(transport.BytesSent);
			var data = new DataStreamReport(new DataStreamStats { MessagesReceived = 4 }, new DataStreamStats { MessagesReceived = 4 }, EventType.ConnectionStats);
			// A count unchanged between snapshots, 4 and 4, comes out null.
			Assert.Null(data.MessagesReceived);
			var channel = ChannelReport.FromJsonArray(ChannelReport.ToJsonArray(new[] { new ChannelReport { Id = "c", MessageBytesSent = 0 } }))[0];
			Assert.Equal(0, channel.MessageBytesSent);
			// An explicit zero survives the array round trip, while a counter that was never set
			// stays null.
			Assert.Null(channel.MessagesSent);
		}

		[Fact]
		public void EventBatchAndEventTypes() {
			var batch = new EventBatch { Events = new[] { new EventInfo { Type = EventType.FromConnectionState(ConnectionState.Failed), Timestamp = new DateTime(2020, 1, 2, 0, 0, 0, DateTimeKind.Utc), Connection = new ConnectionInfo { Id = "c" } } } };
			var json = batch.ToJson();
			// Events are wrapped in an array under the batch key.
			Assert.StartsWith("{\"batch\":[", json);
			var back = EventBatch.FromJson(json).Events[0];
			Assert.Equal("connection.failed", back.Type);
			Assert.Equal(2020, back.Timestamp.Year);
			Assert.Equal("c", back.Connection.Id);
			// A New connection state has no event type.
			Assert.Null(EventType.FromConnectionState(ConnectionState.New));
		}
	}

	public class MediaConfigTests {
		[Fact]
		public void EquivalenceAndRefusedValues() {
			Assert.True(new AudioConfig(48000, 2).IsEquivalent(new AudioConfig(48000, 2)));
			Assert.False(new AudioConfig(48000, 2).IsEquivalent(new AudioConfig(48000, 1)));
			// Audio configs are equivalent only when both clock rate and channel count match.
			Assert.False(new AudioConfig(48000, 2).IsEquivalent(new AudioConfig(8000, 2)));
			var video = new VideoConfig(640, 480, 30);
			Assert.True(video.IsEquivalent(new VideoConfig(new Size(640, 480), 30)));
			// 29.97 and 30 are different frame rates, not equivalent ones.
			Assert.False(video.IsEquivalent(new VideoConfig(640, 480, 29.97)));
			// Frame duration is 1000 / frame rate in milliseconds: 1000 / 25 = 40.
			Assert.Equal(40, new VideoConfig(320, 240, 25).FrameDuration);
			Assert.Throws<Exception>(() => new VideoConfig(null, 30));
			Assert.Throws<Exception>(() => video.FrameRate = 0);
			// The rejected assignment leaves the frame rate at 30.
			Assert.Equal(30, video.FrameRate);
			Assert.Equal("{\"width\":640,\"height\":480}", video.Size.ToJson());
		}
	}

	public class JsonSerializerTests {
		[Fact]
		public void ValuesAndNulls() {
			Assert.Equal("\"a\\\"b\\n\"", JsonSerializer.SerializeString("a\"b\n"));
			Assert.Equal("a\"b\n", JsonSerializer.DeserializeString("\"a\\\"b\\n\""));
			// A string that looks like a timestamp stays a plain string.
			Assert.Equal("2020-01-01T00:00:00Z", JsonSerializer.DeserializeString("\"2020-01-01T00:00:00Z\""));
			Assert.Null(JsonSerializer.DeserializeString("null"));
			Assert.Null(JsonSerializer.DeserializeInteger("null"));
			Assert.Equal("1.5", JsonSerializer.SerializeDouble(1.5));
			Assert.Equal(1.5, JsonSerializer.DeserializeDouble("1.5"));
			Assert.Equal(1L << 40, JsonSerializer.DeserializeLong(JsonSerializer.SerializeLong(1L << 40)));
			Assert.Null(JsonSerializer.DeserializeStringArray("null"));
			Assert.Equal(new long[] { 1, 2 }, JsonSerializer.DeserializeLongArray(JsonSerializer.SerializeLongArray(new long[] { 1, 2 })));
			// A null object serializes to the literal null, and the property callback is not
			// needed.
			Assert.Equal("null", JsonSerializer.SerializeObject<ChannelConfig>(null, (c, d) => { }));
			Assert.Null(ChannelConfig.FromJson("null"));
			var keys = new System.Collections.Generic.List<string>();
			JsonSerializer.DeserializeObject("{\"a\":{\"b\":[1, 2]},\"c\":\"x\"}", () => keys, (k, key, value) => k.Add(key + "=" + value));
			// DeserializeObject passes each value's raw JSON to the callback in compact form, so
			// [1, 2] arrives as [1,2].
			Assert.Equal(new[] { "a={\"b\":[1,2]}", "c=\"x\"" }, keys);
		}
	}
}
