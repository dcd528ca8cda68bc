/*
 * Shared constants and static helpers for the network tool: address and mask defaults, NetIdent
 * ports, packet sizes, transaction ids and bit flags, plus conversions between dotted IPv4
 * strings, byte arrays and uint values. CheckIPAlive pings a host behind a wait cursor, using
 * ChangeMouseCursor to set Mouse.OverrideCursor and then restore it. The two uint conversions are
 * inverses of each other on the same machine, since both go through BitConverter with its native
 * byte order. Failures in CheckIPAlive and SplitNetAddress are written to the console and turned
 * into false or null rather than thrown.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows.Input;

namespace SeldeBex
{
    ////------------------------------------------------------------
    //// Module Level type declarations
    ////------------------------------------------------------------

    class CommonUtils
    {
        public const char ADDRESS_PARTS_SEPARATOR = '.';        // Used both for IPv4 addresses and MAC address

        public const char MACADDRESS_BYTES_SEPARATOR = '-';     // Only for MAC address

        public const string DEFAULT_ZERO_ADDRESS = "0.0.0.0";   // Used both for IPv4 addresses and MAC address

        public const string DEFAULT_MAC_MASK = "";              // No need for MAC mask

        public const string DEFAULT_SUBNET_MASK = "255.255.255.0";

        public const string DEFAULT_GATEWAY = "0.0.0.0";

        /// <summary>
        /// Milliseconds; CheckIPAlive passes it to Ping.Send, so each check waits up to this long
        /// for a reply.
        /// </summary>
        public const int PING_TIMEOUT = 1000;

        // Loggin service related common definitions
        public const string LOGGER_NAME = "LogEIPConfigurationTool";

        // Application behaviors related common definitions
        public const string DEFAULT_MAIN_WINDOW_TITLE = "EIP Configuration Tool *** ";

        // Use '1' in order to activate the Single Process Instance policy
        public const int MAX_PROC_INSTANCES_ALLOWED = 1;

        // We always use the ApplicationData\Roaming environment sub-folder
        public const string CONFIGURATION_FOLDER = "\\EIPCT\\config\\";

        // We always use the ApplicationData\Roaming environment sub-folder
        public const string SERIALIZATION_FOLDER = "\\EIPCT\\serialization\\";

        public const string CONFIGURATION_FILE = "EIPCTConfig.xml";

        public const ushort DEFAULT_SCAN_SECS_TIMEOUT = 5;

        public const ushort MAX_SCAN_SECS_TIMEOUT = 65;
        
        public const int ETHERNET_IP_SLEEP_MSEC = 100;

        public const int ETHERNET_IP_MAX_READ_ATTEMPTS = 20;
        
        public const byte ETH_IP_RESP_PACK_OK = 119;

        public const byte ETH_IP_RESP_PACK_ERROR = 136;

        // Ethernet/IP related constant definitions
        public const int NETIDENT_MASTER_PORT = 25384;

        public const int NETIDENT_SLAVE_PORT = 25383;

        public const ushort DEFAULT_NETIDENT_SETADDR_SECS_TIMEOUT = 10;

        public const string NETIDENT_MAGIC_COOKIE = "HINI";

        public const int NETIDENT_PACKET_LENGTH = 118;

        public const int NETIDENT_VERSION_NUMBER = 0x3E8;

        public const int NETIDENT_IDENTIFY_TRANSACTION_ID = 0x29;

        public const int NETIDENT_SET_ADDR_TRANSACTION_ID = 0x2A;

        public const int NETIDENT_SET_ADDR_FLAGS = 0x7E;

        /// <summary>
        /// Each NID_FLAG value is a distinct single bit, so several can be combined with | and
        /// tested with &amp;; 0x01 to 0x80 fill the low byte and the last three sit in bits 13, 14
        /// and 15.
        /// </summary>
        public const uint NID_FLAG_DEVICE_NAME = 0x01;

        public const uint NID_FLAG_DEVICE_TYPE = 0x02;

        public const uint NID_FLAG_SERIAL_NUMBER = 0x04;

        public const uint NID_FLAG_ETHERNET_ADDRESS = 0x08;

        public const uint NID_FLAG_IP_ADDRESS = 0x10;

        public const uint NID_FLAG_MASTER_PORT_NUMBER = 0x20;

        public const uint NID_FLAG_MASTER_IP_ADDRESS = 0x40;

        public const uint NID_FLAG_ERROR_CODE = 0x80;

        public const uint NID_FLAG_SUBNET_MASK = 0x2000;

        public const uint NID_FLAG_ADDRESS_SWITCH_HEX_FORMAT = 0x4000;

        public const uint NID_FLAG_ADDRESS_SWITCH = 0x8000;

        public enum Status
        {
            NETIDENT_SCAN,
            SETTING_KO,
            STATIC_IP_OK
        }

        /// <summary>
        /// Returns true only when one ICMP echo to IpAddr comes back with IPStatus.Success within
        /// PING_TIMEOUT; any other status, or an exception such as a FormatException from an
        /// unparsable address, gives false.
        /// </summary>
        public static bool CheckIPAlive(String IpAddr)
        {
            System.Net.NetworkInformation.Ping ping = null;
            System.Net.IPAddress address;
            System.Net.NetworkInformation.PingReply reply;
            System.Windows.Input.Cursor savedCursor;
            
            // Kept so the finally block can put back whatever override was active, including null,
            // instead of forcing the default cursor.
            savedCursor = System.Windows.Input.Mouse.OverrideCursor;
            try
            {
                // Ping.Send below is synchronous and blocks for up to PING_TIMEOUT, so the wait
                // cursor stays up for that whole time.
                ChangeMouseCursor(Cursors.Wait);
                ping = new System.Net.NetworkInformation.Ping();
                address = System.Net.IPAddress.Parse(IpAddr);
                reply = ping.Send(address, PING_TIMEOUT);

                if (reply.Status == System.Net.NetworkInformation.IPStatus.Success)
                {
                    Console.WriteLine("Address: {0}", reply.Address.ToString());
                    Console.WriteLine("RoundTrip time: {0}", reply.RoundtripTime);
                    Console.WriteLine("Time to live: {0}", reply.Options.Ttl);
                    Console.WriteLine("Don't fragment: {0}", reply.Options.DontFragment);
                    Console.WriteLine("Buffer size: {0}", reply.Buffer.Length);

                    return true;
                }
                else
                {
                    Console.WriteLine(reply.Status);
                    return false;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
                return false;
            }
            finally
            {
                // ping is still null if an exception came before it was constructed, hence the
                // check before Dispose.
                if (ping != null)
                    ping.Dispose();
                ping = null;
                address = null;
                reply = null;

                // Runs on success, failure and exception alike, so the cursor is not left as Wait.
                ChangeMouseCursor(savedCursor);
            }
        }

        public static byte[] SplitNetAddress(string netAddr)
        {
            byte[] netAddrParts = null;
            string[] addrParts = netAddr.Split(ADDRESS_PARTS_SEPARATOR);

            try
            {
                if (addrParts.Length != 4)
                {
                    netAddrParts = null;
                }
                else
                {
                    netAddrParts = new byte[addrParts.Length];
                    for (int i = 0; i < addrParts.Length; i++)
                    {
                        netAddrParts[i] = byte.Parse(addrParts[i]);
                    }
                }
            }
            catch (Exception ex)
            {
                netAddrParts = null;
                Console.WriteLine(ex.ToString());
            }

            return netAddrParts;
        }

        /// <summary>
        /// Convert an IP address from unsigned integer type to string.
        /// This conversion is exclusively relatated to storage format of an IPv4 network address
        /// </summary>
        /// <param name="uIPAddr"></param>
        /// <returns></returns>
        public static string GetIPAddrStringFromUint(uint uIPAddr)
        {
            byte[] ipByteParts = BitConverter.GetBytes(uIPAddr);

            // Microsoft implementation
            System.Net.IPAddress ipAddress = new System.Net.IPAddress(ipByteParts);
            string ipAddrString = ipAddress.ToString();

            return ipAddrString;
        }

        /// <summary>
        /// Return an IPv4 Unsigned Integer from a dotted string format.
        /// Uses the API provided by a System.Net.IPAddress object
        /// </summary>
        /// <param name="strIPAddr"></param>
        /// <returns></returns>
        public static uint GetIPAddrUintFromString(string strIPAddr)
        {
            // Microsoft implementation
            System.Net.IPAddress ipAddress = System.Net.IPAddress.Parse(strIPAddr);
            byte[] ipByteParts = ipAddress.GetAddressBytes();
            uint uIPAddr = BitConverter.ToUInt32(ipByteParts, 0);

            return uIPAddr;
        }

        public static string GetProvisionalIPBase(string strIPAddr)
        {
            string strProvBase = "";

            string[] ipParts = strIPAddr.Split(ADDRESS_PARTS_SEPARATOR);
            if (ipParts.Length != 4)
            {
                strProvBase = "";
            }
            else
            {
                strProvBase = ipParts[0] + ADDRESS_PARTS_SEPARATOR + ipParts[1] +
                              ADDRESS_PARTS_SEPARATOR + ipParts[2] + ADDRESS_PARTS_SEPARATOR;
            }

            return strProvBase;
        }

        /// <summary>
        /// Setting OverrideCursor to null removes the override, so elements show their own cursors
        /// again.
        /// </summary>
        public static void ChangeMouseCursor(Cursor cursorToSet)
        {
            Mouse.OverrideCursor = cursorToSet;
        }
    }
}
