/*
 * STUN address family codes as bytes: 1 for IPv4 and 2 for IPv6.
 */
namespace VALMEBEX.LiveSwitch.Stun
{
    public class AddressFamily
    {
        public static byte IPv4
        {
            get
            {
                return 1;
            }
        }

        public static byte IPv6
        {
            get
            {
                return 2;
            }
        }
    }
}
