/*
 * Records signalling and media traffic as a text hex dump. Each packet gets made-up IPv4 or IPv6
 * and UDP headers and is printed under a direction marker and timestamp as offset-prefixed rows of
 * sixteen bytes, then appended to a file. The first Write fixes the time base and opens the file,
 * which creates three pooled header buffers and a dispatch queue that does the file writes; Close
 * drains that queue before it frees the buffers and closes the file. SDP offers and answers are
 * rewritten to the given endpoints, stripped of ICE and crypto attributes and wrapped in SIP
 * INVITE, 200 OK, ACK and BYE messages that share one Call-ID, so the exchange reads as a single
 * call. The RTP and RTCP overloads turn their packets into payload buffers for Write, and
 * overloads without endpoints use loopback defaults.
 */
using System;
using System.Linq;
using System.Text;

namespace VALMEBEX.LiveSwitch {
    internal class HexDump {

        private static ILog _Log = Log.GetLogger(typeof(HexDump));
        private static IDataBufferPool _DataBufferPool = DataBufferPool.GetTracer(typeof(HexDump));

        /// <summary>
        /// Guards only the _Opened flag; the rest of Open and Close runs outside the lock.
        /// </summary>
        private object _OpenedLock = new object();
        private bool _Opened;
        private FileStream _File;
        /// <summary>
        /// The wall-clock ticks and the caller's timestamp captured on the first Write; -1 means
        /// nothing has been written yet.
        /// </summary>
        private long _BaseTimestamp = -1;
        private long _FirstTimestamp = -1;
        /// <summary>
        /// Each queued string is one fully formatted packet block.
        /// </summary>
        private DispatchQueue<string> _DispatchQueue;
        /// <summary>
        /// The three header buffers are reused and overwritten by every Write. Open sets their
        /// fixed fields once, and each packet rewrites only the fields that vary.
        /// </summary>
        private DataBuffer _IPv4Header;
        private DataBuffer _IPv6Header;
        private DataBuffer _UdpHeader;
        private const int _UdpProtocolNumber = 17;
        /// <summary>
        /// Once an address that is neither IPv4 nor IPv6 sets this flag, nothing clears it, so
        /// every later Write returns false.
        /// </summary>
        private volatile bool _UnsupportedAddressType;
        /// <summary>
        /// Generated once per instance, so every SIP message it writes carries the same Call-ID.
        /// </summary>
        private string _CallId;

        /// <summary>
        /// The path is only stored here; the file is created on the first Write.
        /// </summary>
        public HexDump(string path) {
            Path = path;
            _CallId = Utility.GenerateId();
        }

        public string Path { get; private set; }

        /// <summary>
        /// Returns false and does nothing if already opened. The flag flips under the lock before
        /// any resource is created, so a second caller cannot open the file again.
        /// </summary>
        public bool Open() {
            lock (_OpenedLock) {
                if (_Opened) {
                    return false;
                }
                _Opened = true;
            }

            _File = new FileStream(Path);
            _File.Open(FileStreamAccess.Write);
            _IPv4Header = _DataBufferPool.Take(20, false, true);
            _IPv6Header = _DataBufferPool.Take(40, false, true);
            _UdpHeader = _DataBufferPool.Take(8, false, true);

            // Byte 0 holds version 4 in its first four bits and the header length in 32-bit words
            // in the next four: 20 / 4 = 5.
            _IPv4Header.Write4(4, 0, 0); // ip version
            _IPv4Header.Write4(_IPv4Header.Length / 4, 0, 4); // ip header length
            _IPv4Header.Write8(255, 8); // ttl

            // For IPv6 only the version and the hop limit are fixed here; Write fills in the
            // lengths and addresses for each packet.
            _IPv6Header.Write4(6, 0, 0); // ip version
            _IPv6Header.Write8(255, 7); // ttl

            // The file is written in this callback rather than in Write, and each item is flushed
            // as soon as it is written.
            _DispatchQueue = new DispatchQueue<string>(item => {
                var data = Utf8.Encode(item);
                _File.Write(data, 0, data.Length);
                _File.Flush();
            });

            return true;
        }

        /// <summary>
        /// Returns false if the file is not open. Because _BaseTimestamp is not reset here, a later
        /// Write skips the first-call branch and never reopens the file.
        /// </summary>
        public bool Close() {
            lock (_OpenedLock) {
                if (!_Opened) {
                    return false;
                }
                _Opened = false;
            }

            if (_DispatchQueue != null) {
                // Draining first lets queued blocks reach the file before the buffers are freed;
                // the file is closed last.
                _DispatchQueue.WaitForDrain();
                _DispatchQueue.Destroy();
                _DispatchQueue = null;
            }

            if (_IPv4Header != null) {
                _IPv4Header.Free();
                _IPv4Header = null;
            }

            if (_IPv6Header != null) {
                _IPv6Header.Free();
                _IPv6Header = null;
            }

            if (_UdpHeader != null) {
                _UdpHeader.Free();
                _UdpHeader = null;
            }

            if (_File != null) {
                _File.Close();
                _File = null;
            }

            return true;
        }

        private string GetDefaultSourceIPAddress(bool send) {
            return send ? "127.0.0.1" : "127.0.0.2";
        }

        private string GetDefaultDestinationIPAddress(bool send) {
            return GetDefaultSourceIPAddress(!send);
        }

        private int GetDefaultSourcePort(bool send) {
            return send ? 1000 : 2000;
        }

        private int GetDefaultDestinationPort(bool send) {
            return GetDefaultSourcePort(!send);
        }

        /// <summary>
        /// Works on a copy made by printing and reparsing the message, so the caller's Sdp.Message
        /// is not changed. Every origin, connection and RTCP address becomes ipAddress, every media
        /// port becomes port, and every transport becomes RTP/AVPF.
        /// </summary>
        private string ProcessSdpMessage(Sdp.Message message, string ipAddress, int port) {
            // Any address that is not IPv4 is labelled IP6.
            var addressType = LocalNetwork.GetAddressType(ipAddress) == AddressType.IPv4 ? Sdp.AddressType.IP4 : Sdp.AddressType.IP6;
            message = Sdp.Message.Parse(message.ToString());

            var origin = message.Origin;
            // Origin and connection data may be absent; only the parts that are present get
            // rewritten.
            if (origin != null) {
                origin.UnicastAddress = ipAddress;
                origin.AddressType = addressType;
            }

            var connectionData = message.ConnectionData;
            if (connectionData != null) {
                connectionData.ConnectionAddress = ipAddress;
                connectionData.AddressType = addressType;
            }

            // no ice or dtls
            message.RemoveSessionAttribute(Sdp.AttributeType.IceFingerprintAttribute);
            // Attribute removal also happens per media section below.
            message.RemoveSessionAttribute(Sdp.AttributeType.CryptoAttribute);

            foreach (var sdpMediaDescription in message.MediaDescriptions) {
                var sdpMedia = sdpMediaDescription.Media;
                if (sdpMedia != null) {
                    // Data channel sections are rewritten too, so they also appear as RTP/AVPF on
                    // the given port.
                    sdpMedia.TransportPort = port;
                    sdpMedia.TransportProtocol = Sdp.Rtp.Media.RtpAvpfTransportProtocol; // no sctp / dtls
                }

                connectionData = sdpMediaDescription.ConnectionData;
                if (connectionData != null) {
                    connectionData.ConnectionAddress = ipAddress;
                    connectionData.AddressType = addressType;
                }

                // no ice or dtls
                foreach(var attribute in sdpMediaDescription.MediaAttributes) {
                    // RTCP attributes are pointed at the same address and port as the media, while
                    // candidate, fingerprint and crypto attributes are removed from the section.
                    var rtcpAttribute = attribute as Sdp.Rtcp.Attribute;
                    if (rtcpAttribute != null) {
                        rtcpAttribute.ConnectionAddress = ipAddress;
                        rtcpAttribute.AddressType = addressType;
                        rtcpAttribute.Port = port;
                    }
                    var iceCandidateAttribute = attribute as Sdp.Ice.CandidateAttribute;
                    if (iceCandidateAttribute != null) {
                        sdpMediaDescription.RemoveMediaAttribute(iceCandidateAttribute);
                    }
                    var iceFingerprintAttribute = attribute as Sdp.Ice.FingerprintAttribute;
                    if (iceFingerprintAttribute != null) {
                        sdpMediaDescription.RemoveMediaAttribute(iceFingerprintAttribute);
                    }
                    var cryptoAttribute = attribute as Sdp.CryptoAttribute;
                    if (cryptoAttribute != null) {
                        sdpMediaDescription.RemoveMediaAttribute(cryptoAttribute);
                    }
                }
            }

            return message.ToString();
        }

        /// <summary>
        /// Uses the loopback defaults for the given direction.
        /// </summary>
        public bool WriteOffer(bool send, long systemTimestamp, Sdp.Message offer) {
            return WriteOffer(send, systemTimestamp, offer, GetDefaultSourceIPAddress(send), GetDefaultDestinationIPAddress(send), GetDefaultSourcePort(send), GetDefaultDestinationPort(send));
        }
        /// <summary>
        /// Both branches name local at the source endpoint and remote at the destination endpoint;
        /// send only decides which of them is the From side and which is the request target. The
        /// SDP body carries the source address and port.
        /// </summary>
        public bool WriteOffer(bool send, long systemTimestamp, Sdp.Message offer, string sourceIPAddress, string destinationIPAddress, int sourcePort, int destinationPort) {
            var processedOffer = ProcessSdpMessage(offer, sourceIPAddress, sourcePort);

            var message = new StringBuilder();

            if (send) {
                message.Append(string.Format("INVITE sip:remote@{0}:{1} SIP/2.0\n", destinationIPAddress, destinationPort.ToString()));
                message.Append(string.Format("Via: SIP/2.0/UDP {0}:{1}\n", sourceIPAddress, sourcePort.ToString()));
                message.Append(string.Format("To: <sip:remote@{0}:{1}>\n", destinationIPAddress, destinationPort.ToString()));
                message.Append(string.Format("From: <sip:local@{0}:{1}>\n", sourceIPAddress, sourcePort.ToString()));
                message.Append(string.Format("Contact: <sip:local@{0}:{1}>\n", sourceIPAddress, sourcePort.ToString()));
            }
            else {
                message.Append(string.Format("INVITE sip:local@{0}:{1} SIP/2.0\n", sourceIPAddress, sourcePort.ToString()));
                message.Append(string.Format("Via: SIP/2.0/UDP {0}:{1}\n", destinationIPAddress, destinationPort.ToString()));
                message.Append(string.Format("To: <sip:local@{0}:{1}>\n", sourceIPAddress, sourcePort.ToString()));
                message.Append(string.Format("From: <sip:remote@{0}:{1}>\n", destinationIPAddress, destinationPort.ToString()));
                message.Append(string.Format("Contact: <sip:remote@{0}:{1}>\n", destinationIPAddress, destinationPort.ToString()));
            }

            message.Append(string.Format("Call-ID: {0}\n", _CallId));
            message.Append(string.Format("Max-Forwards: 255\n"));
            message.Append(string.Format("CSeq: 1 INVITE\n"));
            message.Append(string.Format("Content-Type: application/sdp\n"));
            message.Append(string.Format("Content-Length: {0}\n", processedOffer.Length.ToString()));
            message.Append("\n");
            message.Append(string.Format("{0}\n", processedOffer));
            message.Append("\n");

            // The whole SIP text becomes one UDP payload buffer.
            return Write(send, systemTimestamp, new DataBuffer[] { DataBuffer.Wrap(Utf8.Encode(message.ToString())) }, sourceIPAddress, destinationIPAddress, sourcePort, destinationPort);
        }

        public bool WriteAnswer(bool send, long systemTimestamp, Sdp.Message answer) {
            return WriteAnswer(send, systemTimestamp, answer, GetDefaultSourceIPAddress(send), GetDefaultDestinationIPAddress(send), GetDefaultSourcePort(send), GetDefaultDestinationPort(send));
        }
        /// <summary>
        /// Writes the 200 OK, then an ACK in the opposite direction with the endpoints swapped and
        /// the same timestamp. If the first Write returns false, no ACK is written.
        /// </summary>
        public bool WriteAnswer(bool send, long systemTimestamp, Sdp.Message answer, string sourceIPAddress, string destinationIPAddress, int sourcePort, int destinationPort) {
            var processedAnswer = ProcessSdpMessage(answer, sourceIPAddress, sourcePort);

            var message = new StringBuilder();

            if (send) {
                message.Append(string.Format("SIP/2.0 200 OK\n"));
                message.Append(string.Format("Via: SIP/2.0/UDP {0}:{1}\n", destinationIPAddress, destinationPort.ToString()));
                message.Append(string.Format("To: <sip:local@{0}:{1}>\n", sourceIPAddress, sourcePort.ToString()));
                message.Append(string.Format("From: <sip:remote@{0}:{1}>\n", destinationIPAddress, destinationPort.ToString()));
                message.Append(string.Format("Contact: <sip:local@{0}:{1}>\n", sourceIPAddress, sourcePort.ToString()));
            }
            else {
                message.Append(string.Format("SIP/2.0 200 OK\n"));
                message.Append(string.Format("Via: SIP/2.0/UDP {0}:{1}\n", sourceIPAddress, sourcePort.ToString()));
                message.Append(string.Format("To: <sip:remote@{0}:{1}>\n", destinationIPAddress, destinationPort.ToString()));
                message.Append(string.Format("From: <sip:local@{0}:{1}>\n", sourceIPAddress, sourcePort.ToString()));
                message.Append(string.Format("Contact: <sip:remote@{0}:{1}>\n", destinationIPAddress, destinationPort.ToString()));
            }

            message.Append(string.Format("Call-ID: {0}\n", _CallId));
            message.Append(string.Format("Max-Forwards: 255\n"));
            message.Append(string.Format("CSeq: 1 INVITE\n"));
            message.Append(string.Format("Content-Type: application/sdp\n"));
            message.Append(string.Format("Content-Length: {0}\n", processedAnswer.Length.ToString()));
            message.Append("\n");
            message.Append(string.Format("{0}\n", processedAnswer));
            message.Append("\n");

            if (!Write(send, systemTimestamp, new DataBuffer[] { DataBuffer.Wrap(Utf8.Encode(message.ToString())) }, sourceIPAddress, destinationIPAddress, sourcePort, destinationPort)) {
                return false;
            }

            // write the ack immediately in response
            return WriteAck(!send, systemTimestamp, destinationIPAddress, sourceIPAddress, destinationPort, sourcePort);
        }

        /// <summary>
        /// CSeq 1 ties the ACK to the INVITE; it has no body, so Content-Length is 0.
        /// </summary>
        private bool WriteAck(bool send, long systemTimestamp, string sourceIPAddress, string destinationIPAddress, int sourcePort, int destinationPort) {
            var message = new StringBuilder();

            if (send) {
                message.Append(string.Format("ACK sip:remote@{0}:{1} SIP/2.0\n", destinationIPAddress, destinationPort.ToString()));
                message.Append(string.Format("Via: SIP/2.0/UDP {0}:{1}\n", sourceIPAddress, sourcePort.ToString()));
                message.Append(string.Format("To: <sip:remote@{0}:{1}>\n", destinationIPAddress, destinationPort.ToString()));
                message.Append(string.Format("From: <sip:local@{0}:{1}>\n", sourceIPAddress, sourcePort.ToString()));
                message.Append(string.Format("Contact: <sip:local@{0}:{1}>\n", sourceIPAddress, sourcePort.ToString()));
            }
            else {
                message.Append(string.Format("ACK sip:local@{0}:{1} SIP/2.0\n", sourceIPAddress, sourcePort.ToString()));
                message.Append(string.Format("Via: SIP/2.0/UDP {0}:{1}\n", destinationIPAddress, destinationPort.ToString()));
                message.Append(string.Format("To: <sip:local@{0}:{1}>\n", sourceIPAddress, sourcePort.ToString()));
                message.Append(string.Format("From: <sip:remote@{0}:{1}>\n", destinationIPAddress, destinationPort.ToString()));
                message.Append(string.Format("Contact: <sip:remote@{0}:{1}>\n", destinationIPAddress, destinationPort.ToString()));
            }

            message.Append(string.Format("Call-ID: {0}\n", _CallId));
            message.Append(string.Format("Max-Forwards: 255\n"));
            message.Append(string.Format("CSeq: 1 ACK\n"));
            message.Append(string.Format("Content-Length: 0\n"));
            message.Append("\n");

            return Write(send, systemTimestamp, new DataBuffer[] { DataBuffer.Wrap(Utf8.Encode(message.ToString())) }, sourceIPAddress, destinationIPAddress, sourcePort, destinationPort);
        }

        public bool WriteBye(bool send, long systemTimestamp) {
            return WriteBye(send, systemTimestamp, GetDefaultSourceIPAddress(send), GetDefaultDestinationIPAddress(send), GetDefaultSourcePort(send), GetDefaultDestinationPort(send));
        }
        /// <summary>
        /// CSeq 2 places the BYE and its OK after the INVITE exchange. The OK goes out with !send
        /// and swapped endpoints, and only after the BYE was written.
        /// </summary>
        public bool WriteBye(bool send, long systemTimestamp, string sourceIPAddress, string destinationIPAddress, int sourcePort, int destinationPort) {
            var message = new StringBuilder();

            if (send) {
                message.Append(string.Format("BYE sip:remote@{0}:{1} SIP/2.0\n", destinationIPAddress, destinationPort.ToString()));
                message.Append(string.Format("Via: SIP/2.0/UDP {0}:{1}\n", sourceIPAddress, sourcePort.ToString()));
                message.Append(string.Format("To: <sip:remote@{0}:{1}>\n", destinationIPAddress, destinationPort.ToString()));
                message.Append(string.Format("From: <sip:local@{0}:{1}>\n", sourceIPAddress, sourcePort.ToString()));
                message.Append(string.Format("Contact: <sip:local@{0}:{1}>\n", sourceIPAddress, sourcePort.ToString()));
            }
            else {
                message.Append(string.Format("BYE sip:local@{0}:{1} SIP/2.0\n", sourceIPAddress, sourcePort.ToString()));
                message.Append(string.Format("Via: SIP/2.0/UDP {0}:{1}\n", destinationIPAddress, destinationPort.ToString()));
                message.Append(string.Format("To: <sip:local@{0}:{1}>\n", sourceIPAddress, sourcePort.ToString()));
                message.Append(string.Format("From: <sip:remote@{0}:{1}>\n", destinationIPAddress, destinationPort.ToString()));
                message.Append(string.Format("Contact: <sip:remote@{0}:{1}>\n", destinationIPAddress, destinationPort.ToString()));
            }

            message.Append(string.Format("Call-ID: {0}\n", _CallId));
            message.Append(string.Format("Max-Forwards: 255\n"));
            message.Append(string.Format("CSeq: 2 BYE\n"));
            message.Append(string.Format("Content-Length: 0\n"));
            message.Append("\n");

            if (!Write(send, systemTimestamp, new DataBuffer[] { DataBuffer.Wrap(Utf8.Encode(message.ToString())) }, sourceIPAddress, destinationIPAddress, sourcePort, destinationPort)) {
                return false;
            }

            // write the ok immediately in response
            return WriteOK(!send, systemTimestamp, destinationIPAddress, sourceIPAddress, destinationPort, sourcePort);
        }

        /// <summary>
        /// Same header layout as the answer in WriteAnswer, but with CSeq 2 BYE and no body.
        /// </summary>
        private bool WriteOK(bool send, long systemTimestamp, string sourceIPAddress, string destinationIPAddress, int sourcePort, int destinationPort) {
            var message = new StringBuilder();

            if (send) {
                message.Append(string.Format("SIP/2.0 200 OK\n"));
                message.Append(string.Format("Via: SIP/2.0/UDP {0}:{1}\n", destinationIPAddress, destinationPort.ToString()));
                message.Append(string.Format("To: <sip:local@{0}:{1}>\n", sourceIPAddress, sourcePort.ToString()));
                message.Append(string.Format("From: <sip:remote@{0}:{1}>\n", destinationIPAddress, destinationPort.ToString()));
                message.Append(string.Format("Contact: <sip:local@{0}:{1}>\n", sourceIPAddress, sourcePort.ToString()));
            }
            else {
                message.Append(string.Format("SIP/2.0 200 OK\n"));
                message.Append(string.Format("Via: SIP/2.0/UDP {0}:{1}\n", sourceIPAddress, sourcePort.ToString()));
                message.Append(string.Format("To: <sip:remote@{0}:{1}>\n", destinationIPAddress, destinationPort.ToString()));
                message.Append(string.Format("From: <sip:local@{0}:{1}>\n", sourceIPAddress, sourcePort.ToString()));
                message.Append(string.Format("Contact: <sip:remote@{0}:{1}>\n", destinationIPAddress, destinationPort.ToString()));
            }

            message.Append(string.Format("Call-ID: {0}\n", _CallId));
            message.Append(string.Format("Max-Forwards: 255\n"));
            message.Append(string.Format("CSeq: 2 BYE\n"));
            message.Append(string.Format("Content-Length: 0\n"));
            message.Append("\n");

            return Write(send, systemTimestamp, new DataBuffer[] { DataBuffer.Wrap(Utf8.Encode(message.ToString())) }, sourceIPAddress, destinationIPAddress, sourcePort, destinationPort);
        }

        public bool WriteRtp(bool send, long systemTimestamp, RtpPacketHeader rtpPacketHeader, DataBuffer rtpPayload) {
            return WriteRtp(send, systemTimestamp, rtpPacketHeader, rtpPayload, GetDefaultSourceIPAddress(send), GetDefaultDestinationIPAddress(send), GetDefaultSourcePort(send), GetDefaultDestinationPort(send));
        }
        public bool WriteRtp(bool send, long systemTimestamp, RtpPacketHeader rtpPacketHeader, DataBuffer rtpPayload, string sourceIPAddress, string destinationIPAddress, int sourcePort, int destinationPort) {
            // The buffer is sized from the header's own length, serialized at offset 0 and freed
            // in finally, so it goes back to the pool whether Write returns true, returns false or
            // throws.
            var header = _DataBufferPool.Take(rtpPacketHeader.CalculateHeaderLength());
            try {
                rtpPacketHeader.WriteTo(header, 0);
                return Write(send, systemTimestamp, new DataBuffer[] { header, rtpPayload }, sourceIPAddress, destinationIPAddress, sourcePort, destinationPort);
            }
            finally {
                header.Free();
            }
        }

        public bool WriteRtcp(bool send, long systemTimestamp, Rtcp.Packet[] rtcpPackets) {
            return WriteRtcp(send, systemTimestamp, rtcpPackets, GetDefaultSourceIPAddress(send), GetDefaultDestinationIPAddress(send), GetDefaultSourcePort(send), GetDefaultDestinationPort(send));
        }
        public bool WriteRtcp(bool send, long systemTimestamp, Rtcp.Packet[] rtcpPackets, string sourceIPAddress, string destinationIPAddress, int sourcePort, int destinationPort) {
            // All packets become consecutive payload buffers of one UDP datagram in array order;
            // an empty array writes a datagram with only IP and UDP headers.
            var payload = new DataBuffer[rtcpPackets.Length];
            for (var x = 0; x < rtcpPackets.Length; x++) {
                payload[x] = rtcpPackets[x].Buffer;
            }
            return Write(send, systemTimestamp, payload, sourceIPAddress, destinationIPAddress, sourcePort, destinationPort);
        }

        /// <summary>
        /// The first call fixes the time base and opens the file; after Close, nothing is written.
        /// </summary>
        public bool Write(bool send, long systemTimestamp, DataBuffer[] payload, string sourceIPAddress, string destinationIPAddress, int sourcePort, int destinationPort) {
            // The wall clock is read only once, and later blocks add the caller's timestamp
            // difference to it as DateTime ticks of 100 nanoseconds. Example: a first call at
            // 5,000,000 and a later one at 15,000,000 are printed one second apart.
            if (_BaseTimestamp == -1) {
                _BaseTimestamp = DateTime.UtcNow.Ticks;
                _FirstTimestamp = systemTimestamp;
                Open();
            }
            if (!_Opened) {
                return false;
            }

            // Only the source address picks IPv4 or IPv6; the destination bytes go into a header
            // of the same family.
            var addressType = LocalNetwork.GetAddressType(sourceIPAddress);
            if (addressType != AddressType.IPv4 && addressType != AddressType.IPv6) {
                // Warns only once; after that the flag ends this call and every later one.
                if (!_UnsupportedAddressType) {
                    _Log.Warn(string.Format("Address type '{0}' is not supported.", addressType.ToString()));
                    _UnsupportedAddressType = true;
                }
            }
            if (_UnsupportedAddressType) {
                return false;
            }

            var sb = new StringBuilder();
            sb.Append(string.Format("{0} {1}\n", send ? "O " : "I ", Iso8601Timestamp.DateTimeToIso8601(new DateTime(_BaseTimestamp + (systemTimestamp - _FirstTimestamp)))));

            var ipHeaderLength = addressType == AddressType.IPv4 ? _IPv4Header.Length : _IPv6Header.Length;
            // Example: an IPv4 packet with a 12-byte RTP header and a 100-byte payload gives a
            // total length of 20 + 8 + 112 = 140 and a UDP length of 120.
            var udpHeaderLength = _UdpHeader.Length;
            var payloadLength = 0;

            for (var x = 0; x < payload.Length; x++) {
                payloadLength += payload[x].Length;
            }

            var packetHex = string.Empty;

            if (addressType == AddressType.IPv4) {
                // The total length at byte 2 counts the IP header, the UDP header and the payload.
                // Protocol 17 at byte 9 marks UDP, and the checksum is left at zero.
                _IPv4Header.Write16(ipHeaderLength + udpHeaderLength + payloadLength, 2); // total length

                _IPv4Header.Write8(_UdpProtocolNumber, 9); // transport protocol
                _IPv4Header.Write16(0, 10); // checksum

                _IPv4Header.WriteBytes(LocalNetwork.GetAddressBytes(sourceIPAddress), 12);
                _IPv4Header.WriteBytes(LocalNetwork.GetAddressBytes(destinationIPAddress), 16);

                // assemble packet
                packetHex += _IPv4Header.ToHexString();
            }
            else {
                // The IPv6 payload length leaves out the 40-byte fixed header; the next header is
                // at byte 6, and the addresses start at bytes 8 and 24.
                _IPv6Header.Write16(udpHeaderLength + payloadLength, 4); // payload length

                _IPv6Header.Write8(_UdpProtocolNumber, 6); // next header number

                _IPv6Header.WriteBytes(LocalNetwork.GetAddressBytes(sourceIPAddress), 8);
                _IPv6Header.WriteBytes(LocalNetwork.GetAddressBytes(destinationIPAddress), 24);

                // assemble packet
                packetHex += _IPv6Header.ToHexString();
            }

            // The UDP length covers its own 8 bytes plus the payload; both ports come straight
            // from the arguments.
            _UdpHeader.Write16(sourcePort, 0);
            _UdpHeader.Write16(destinationPort, 2);
            _UdpHeader.Write16(udpHeaderLength + payloadLength, 4); // length
            _UdpHeader.Write16(0, 6); // checksum

            // assemble packet
            packetHex += _UdpHeader.ToHexString();
            // The row loop reads these characters two at a time, one byte each.
            for (var x = 0; x < payload.Length; x++) {
                packetHex += payload[x].ToHexString();
            }

            // convert packet into hexdump
            const int bytesPerLine = 16;
            // read counts bytes for the offset column, while position counts characters in
            // packetHex, hence 16 against 32.
            const int charsPerLine = bytesPerLine * 2;
            var read = 0;
            var position = 0;

            // Each row is the three-byte offset in hex followed by up to 16 space-separated bytes.
            // Example: a 45-byte packet gives 90 hex characters and rows at offsets 0, 16 and 32,
            // the last holding 13 bytes.
            while (position < packetHex.Length) {
                // packet position
                sb.Append(BitAssistant.GetHexString(Binary.ToBytes24(read, false)));
                read += bytesPerLine;

                // packet content
                for (var x = position; (x < position + charsPerLine) && (x < packetHex.Length); x += 2) {
                    sb.Append(' ');
                    sb.Append(packetHex[x]);
                    sb.Append(packetHex[x + 1]);
                }

                position += charsPerLine;

                sb.Append("\n");
            }

            // The block is queued rather than written here; the write and flush happen on the
            // dispatch queue.
            _DispatchQueue.Enqueue(sb.ToString());

            return true;
        }
    }
}
