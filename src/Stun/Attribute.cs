using System;

namespace VALMEBEX.LiveSwitch.Stun
{
    /// <summary>
    /// A STUN attribute (RFC 5389 section 15): a 16-bit type, a 16-bit value length, then the value,
    /// zero-padded to a multiple of 4 bytes. The length field leaves the padding out.
    /// </summary>
    public abstract class Attribute
    {
        /// <summary>
        /// ALTERNATE-SERVER.
        /// </summary>
        public static int AlternateServerType
        {
            get
            {
                return 0x8023;
            }
        }

        public abstract int TypeValue { get; }

        /// <summary>
        /// The value's length without padding.
        /// </summary>
        protected abstract int GetValueLength();

        protected abstract void WriteValueTo(DataBuffer buffer, int offset);

        /// <summary>
        /// Bytes the attribute takes on the wire: 4 for type and length, plus the padded value.
        /// </summary>
        public int CalculateLength()
        {
            return 4 + Pad(GetValueLength());
        }

        /// <summary>
        /// Writes type, length, value and zero padding at offset; returns the bytes written.
        /// </summary>
        public int WriteTo(DataBuffer buffer, int offset)
        {
            var valueLength = GetValueLength();
            buffer.Write16(TypeValue, offset);
            buffer.Write16(valueLength, offset + 2);
            WriteValueTo(buffer, offset + 4);
            for (var i = valueLength; i < Pad(valueLength); i++)
            {
                buffer.Write8(0, offset + 4 + i);
            }
            return 4 + Pad(valueLength);
        }

        /// <summary>
        /// Reads the attribute at offset by its type. Null for a type this library does not read,
        /// for a length field that runs past the buffer, and for a value the type's reader rejects
        /// or whose length disagrees with the length field.
        /// </summary>
        public static Attribute ReadFrom(DataBuffer buffer, int offset)
        {
            var type = buffer.Read16(offset);
            var valueLength = buffer.Read16(offset + 2);
            if (offset + 4 + valueLength > buffer.Length)
            {
                return null;
            }
            // The reader sees only the declared value, so a value longer than its length field
            // throws here instead of reading the next attribute.
            var value = new DataBuffer(buffer.Data, buffer.Index + offset + 4, valueLength, buffer.LittleEndian, null);
            Attribute attribute = null;
            try
            {
                if (type == AlternateServerType)
                {
                    attribute = AlternateServerAttribute.ReadValueFrom(value, 0);
                }
            }
            catch (ArgumentOutOfRangeException)
            {
                return null;
            }
            if (attribute == null || attribute.GetValueLength() != valueLength)
            {
                return null;
            }
            return attribute;
        }

        private static int Pad(int length)
        {
            return (length + 3) & ~3;
        }

        /// <summary>
        /// Reads a Stun.AddressFamily byte; any other value is AddressType.Invalid.
        /// </summary>
        protected static AddressType ReadAddressType(DataBuffer buffer, int offset)
        {
            var family = buffer.Read8(offset);
            if (family == AddressFamily.IPv4)
            {
                return AddressType.IPv4;
            }
            if (family == AddressFamily.IPv6)
            {
                return AddressType.IPv6;
            }
            return AddressType.Invalid;
        }

        protected static int ReadPort(DataBuffer buffer, int offset)
        {
            return buffer.Read16(offset);
        }

        /// <summary>
        /// Reads 4 (IPv4) or 16 (IPv6) bytes as an address string.
        /// </summary>
        protected static string ReadIPAddress(DataBuffer buffer, int offset, AddressType addressType)
        {
            var bytes = buffer.ReadBytes(offset, addressType == AddressType.IPv4 ? 4 : 16);
            return new System.Net.IPAddress(bytes).ToString();
        }

        /// <summary>
        /// Writes the Stun.AddressFamily byte; throws for AddressType.Invalid.
        /// </summary>
        protected static void WriteAddressType(DataBuffer buffer, int offset, AddressType addressType)
        {
            if (addressType == AddressType.Invalid)
            {
                throw new ArgumentException("A STUN address must be IPv4 or IPv6.", "addressType");
            }
            buffer.Write8(addressType == AddressType.IPv4 ? AddressFamily.IPv4 : AddressFamily.IPv6, offset);
        }

        protected static void WritePort(DataBuffer buffer, int offset, int port)
        {
            buffer.Write16(port, offset);
        }

        /// <summary>
        /// Writes the address bytes; throws if ipAddress is not of addressType.
        /// </summary>
        protected static void WriteIPAddress(DataBuffer buffer, int offset, AddressType addressType, string ipAddress)
        {
            if (LocalNetwork.GetAddressType(ipAddress) != addressType)
            {
                throw new ArgumentException(string.Format("'{0}' is not an {1} address.", ipAddress, addressType), "ipAddress");
            }
            buffer.WriteBytes(LocalNetwork.GetAddressBytes(ipAddress), offset);
        }
    }
}
