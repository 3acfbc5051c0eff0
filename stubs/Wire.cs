using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace VALMEBEX.LiveSwitch {
	/// <summary>
	/// STAND-IN for the network stack a connection runs on: in place of STUN connectivity checks,
	/// DTLS, SRTP and SCTP, the peers exchange plain UDP datagrams on this machine. A wire is one
	/// socket (the connection's host candidate). Each datagram starts with its kind: a check or
	/// its answer (with the sender's connection id), an RTP packet for a media section, or a
	/// data-channel message for a label. Nothing is encrypted.
	/// </summary>
	internal class Wire {
		private const byte CheckKind = 1;
		private const byte CheckResponseKind = 2;
		private const byte RtpKind = 3;
		private const byte DataKind = 4;
		private const byte CloseKind = 5;
		private const byte ControlKind = 6;

		/// <summary>
		/// The address wires bind to: this machine's loopback address.
		/// </summary>
		public static IPAddress BindAddress { get; set; } = System.Net.IPAddress.Loopback;

		private readonly UdpClient _Socket;

		public Wire() {
			_Socket = new UdpClient(new IPEndPoint(BindAddress, 0));
			var local = (IPEndPoint)_Socket.Client.LocalEndPoint;
			IPAddress = local.Address.ToString();
			Port = local.Port;
			new Thread(Receive) { IsBackground = true, Name = "Wire " + Port }.Start();
		}

		public string IPAddress { get; private set; }

		public int Port { get; private set; }

		/// <summary>
		/// A check (or, when the flag is set, its answer) from an address, with the sender's
		/// connection id.
		/// </summary>
		public Action3<IPEndPoint, bool, string> OnCheck { get; set; }

		/// <summary>
		/// An RTP packet for the media section of the given index.
		/// </summary>
		public Action2<int, DataBuffer> OnRtp { get; set; }

		/// <summary>
		/// A message for the data section of the given index and the channel of the label; its
		/// RemoteConnectionId is the sender's connection id.
		/// </summary>
		public Action3<int, string, DataMessage> OnData { get; set; }

		/// <summary>
		/// A control message (key-frame and bitrate requests, in place of RTCP feedback) for the
		/// media section of the given index, as the JSON of a signalling Message.
		/// </summary>
		public Action2<int, string> OnControl { get; set; }

		/// <summary>
		/// The other side closed its connection (in place of a DTLS close alert).
		/// </summary>
		public Action0 OnClose { get; set; }

		/// <summary>
		/// Stands in for the SHA-256 fingerprint of a DTLS certificate: a new random identity.
		/// </summary>
		public string Fingerprint { get; } = BitConverter.ToString(System.Security.Cryptography.SHA256.Create().ComputeHash(Guid.NewGuid().ToByteArray())).Replace('-', ':');

		private long _BytesSent, _BytesReceived;

		public long BytesSent {
			get { return Interlocked.Read(ref _BytesSent); }
		}

		public long BytesReceived {
			get { return Interlocked.Read(ref _BytesReceived); }
		}

		/// <summary>
		/// The most a datagram carries.
		/// </summary>
		public const int MaxDatagramSize = 65507;

		public void SendCheck(string ipAddress, int port, bool response, string connectionId) {
			var id = Utf8.Encode(connectionId);
			var datagram = new byte[1 + id.Length];
			datagram[0] = response ? CheckResponseKind : CheckKind;
			Buffer.BlockCopy(id, 0, datagram, 1, id.Length);
			Send(datagram, ipAddress, port);
		}

		public void SendRtp(string ipAddress, int port, int index, byte[] packet) {
			var datagram = new byte[2 + packet.Length];
			datagram[0] = RtpKind;
			datagram[1] = (byte)index;
			Buffer.BlockCopy(packet, 0, datagram, 2, packet.Length);
			Send(datagram, ipAddress, port);
		}

		public void SendData(string ipAddress, int port, int index, string label, string connectionId, DataMessage message) {
			var isString = message.DataString != null;
			var data = isString ? Utf8.Encode(message.DataString) : message.DataBytes.ToArray();
			byte[] labelBytes = Utf8.Encode(label), id = Utf8.Encode(connectionId);
			var buffer = DataBuffer.Wrap(new byte[5 + labelBytes.Length + id.Length + data.Length]);
			buffer.Write8(DataKind, 0);
			buffer.Write8(index, 1);
			buffer.Write8(isString ? 1 : 0, 2);
			buffer.Write8(labelBytes.Length, 3);
			buffer.WriteBytes(labelBytes, 4);
			buffer.Write8(id.Length, 4 + labelBytes.Length);
			buffer.WriteBytes(id, 5 + labelBytes.Length);
			buffer.WriteBytes(data, 5 + labelBytes.Length + id.Length);
			Send(buffer.Data, ipAddress, port);
		}

		public void SendControl(string ipAddress, int port, int index, string messageJson) {
			var json = Utf8.Encode(messageJson);
			var datagram = new byte[2 + json.Length];
			datagram[0] = ControlKind;
			datagram[1] = (byte)index;
			Buffer.BlockCopy(json, 0, datagram, 2, json.Length);
			Send(datagram, ipAddress, port);
		}

		public void SendClose(string ipAddress, int port) {
			Send(new[] { CloseKind }, ipAddress, port);
		}

		public void Close() {
			_Socket.Close();
		}

		private void Send(byte[] datagram, string ipAddress, int port) {
			try {
				_Socket.Send(datagram, datagram.Length, new IPEndPoint(System.Net.IPAddress.Parse(ipAddress), port));
				Interlocked.Add(ref _BytesSent, datagram.Length);
			} catch (ObjectDisposedException) {
			} catch (SocketException ex) {
				Log.Debug("Wire could not send a datagram: " + ex.Message);
			}
		}

		private void Receive() {
			var remote = new IPEndPoint(System.Net.IPAddress.Any, 0);
			while (true) {
				byte[] datagram;
				try {
					datagram = _Socket.Receive(ref remote);
				} catch (SocketException) {
					continue;
				} catch (ObjectDisposedException) {
					return;
				}
				Interlocked.Add(ref _BytesReceived, datagram.Length);
				try {
					Dispatch(datagram, remote);
				} catch (Exception ex) {
					Log.Error("Wire could not handle a datagram.", ex);
				}
			}
		}

		private void Dispatch(byte[] datagram, IPEndPoint remote) {
			var buffer = DataBuffer.Wrap(datagram);
			switch (datagram[0]) {
				case CheckKind:
				case CheckResponseKind:
					OnCheck?.Invoke(remote, datagram[0] == CheckResponseKind, Utf8.Decode(buffer.ReadBytes(1, datagram.Length - 1)));
					break;
				case RtpKind:
					OnRtp?.Invoke(datagram[1], DataBuffer.Wrap(buffer.ReadBytes(2, datagram.Length - 2)));
					break;
				case DataKind:
					var labelLength = datagram[3];
					var idLength = datagram[4 + labelLength];
					var dataOffset = 5 + labelLength + idLength;
					var data = buffer.ReadBytes(dataOffset, datagram.Length - dataOffset);
					var message = datagram[2] == 1 ? new DataMessage(Utf8.Decode(data)) : new DataMessage(DataBuffer.Wrap(data));
					message.RemoteConnectionId = Utf8.Decode(buffer.ReadBytes(5 + labelLength, idLength));
					OnData?.Invoke(datagram[1], Utf8.Decode(buffer.ReadBytes(4, labelLength)), message);
					break;
				case ControlKind:
					OnControl?.Invoke(datagram[1], Utf8.Decode(buffer.ReadBytes(2, datagram.Length - 2)));
					break;
				case CloseKind:
					OnClose?.Invoke();
					break;
			}
		}
	}
}
