/*
 * STUN ALTERNATE-SERVER attribute holding an address and port. It is written to a buffer as a zero
 * byte, a family byte, a two-byte port and then the address bytes, and read back using the same
 * offsets.
 */
namespace VALMEBEX.LiveSwitch.Stun
{
    public class AlternateServerAttribute : Attribute
    {
        public string IPAddress { get; set; }

        public int Port { get; set; }

        public override int TypeValue
        {
            get
            {
                return AlternateServerType;
            }
        }

        /// <summary>
        /// Used by ReadValueFrom, which sets the properties directly without the sanitising the
        /// public constructor applies.
        /// </summary>
        private AlternateServerAttribute()
        {

        }

        public AlternateServerAttribute(string ipAddress, int port)
        {
            IPAddress = TransportAddress.SanitizeIPAddress(ipAddress);
            Port = port;
        }

        /// <summary>
        /// Offsets follow the layout, with the family at +1, the port at +2 and the address at +4;
        /// an invalid family returns null instead of an attribute.
        /// </summary>
        public static new AlternateServerAttribute ReadValueFrom(DataBuffer buffer, int offset)
        {
            var addressType = ReadAddressType(buffer, offset + 1);
            if (addressType == AddressType.Invalid)
            {
                return null;
            }
            else
            {
                return new AlternateServerAttribute
                {
                    Port = ReadPort(buffer, offset + 2),
                    IPAddress = ReadIPAddress(buffer, offset + 4, addressType)
                };
            }
        }

        /// <summary>
        /// Four header bytes plus the address give 4 + 4 = 8 for IPv4; any other address type is
        /// sized as 4 + 16 = 20.
        /// </summary>
        protected override int GetValueLength()
        {
            if (LocalNetwork.GetAddressType(IPAddress) == AddressType.IPv4)
            {
                return 8;
            }
            else
            {
                return 20;
            }
        }

        protected override void WriteValueTo(DataBuffer buffer, int offset)
        {
            var addressType = LocalNetwork.GetAddressType(IPAddress);
            buffer.Write8(0, offset);
            WriteAddressType(buffer, offset + 1, addressType);
            WritePort(buffer, offset + 2, Port);
            WriteIPAddress(buffer, offset + 4, addressType, IPAddress);
        }

        public override string ToString()
        {
            return string.Format("ALTERNATE-SERVER {0}:{1}", IPAddress, Port.ToString());
        }
    }
}
