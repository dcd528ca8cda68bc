/*
 * Names the 16-bit extended status codes that can accompany a router status, mostly about
 * connection setup and resource failures. The values fall in separate bands: 0x100 to 0x131 for
 * connection parameters and matching checks, 0x203 to 0x207 for timeouts and message size, and
 * 0x301 to 0x320 for resource and path problems, with 0xff alone as the no-extended marker.
 * Several are written in decimal, so convert to hex before adding a code to avoid reusing a value.
 */
namespace EtIPAdapter
{
    /// <summary>
    /// Holds only constants; each value is unique across all bands, so a value maps back to at most
    /// one name.
    /// </summary>
    public class CIPExtendedErrorCodes
    {
        public const int ROUTER_EXT_ERR_NO_BUFFER_MEMORY_AVAILABLE = 0x301;
        /// <summary>
        /// 770 is 0x302, filling the gap between 0x301 and 0x303.
        /// </summary>
        public const int ROUTER_EXT_ERR_BANDWIDTH_NOT_AVAILABLE = 770;
        public const int ROUTER_EXT_ERR_TAG_FILTERS_NOT_AVAILABLE = 0x303;
        public const int ROUTER_EXT_ERR_REAL_TIME_DATA_NOT_CONFIG = 0x304;
        /// <summary>
        /// Jumps from 0x304 to 0x311; values 0x305 to 0x310 have no name here.
        /// </summary>
        public const int ROUTER_EXT_ERR_PORT_NOT_AVAILABLE = 0x311;
        public const int ROUTER_EXT_ERR_LINK_ADDR_NOT_AVAILABLE = 0x312;
        /// <summary>
        /// 0x313 and 0x314 are unnamed; 790 below is 0x316, keeping 0x315 to 0x320 contiguous.
        /// </summary>
        public const int ROUTER_EXT_ERR_INVALID_SEGMENT_TYPE_VALUE = 0x315;
        public const int ROUTER_EXT_ERR_PATH_CONNECTION_MISMATCH = 790;
        public const int ROUTER_EXT_ERR_INVALID_NETWORK_SEGMENT = 0x317;
        public const int ROUTER_EXT_ERR_INVALID_LINK_ADDRESS = 0x318;
        public const int ROUTER_EXT_ERR_SECOND_RESOURCES_NOT_AVAILABLE = 0x319;
        public const int ROUTER_EXT_ERR_CONNECTION_ALREADY_ESTABLISHED = 0x31a;
        public const int ROUTER_EXT_ERR_DIRECT_CONN_ALREADY_ESTABLISHED = 0x31b;
        public const int ROUTER_EXT_ERR_MISC = 0x31c;
        public const int ROUTER_EXT_ERR_REDUNDANT_CONNECTION_MISMATCH = 0x31d;
        public const int ROUTER_EXT_ERR_NO_MORE_CONSUMER_RESOURCES = 0x31e;
        public const int ROUTER_EXT_ERR_NO_TARGET_PATH_RESOURCES = 0x31f;
        /// <summary>
        /// 800 is 0x320, the last value of the 0x300 band.
        /// </summary>
        public const int ROUTER_EXT_ERR_VENDOR_SPECIFIC = 800;
        /// <summary>
        /// 0xff is below every other value here, so a test such as value &gt;= 0x100 separates the
        /// marker from the real extended codes.
        /// </summary>
        public const int ROUTER_EXT_ERR_NO_EXTENDED = 0xff;
        /// <summary>
        /// The 0x100 band has holes at 0x101, 0x102, 0x104, 0x105 and 0x10a to 0x10f.
        /// </summary>
        public const int ROUTER_EXT_ERR_DUPLICATE_FWD_OPEN = 0x100;
        public const int ROUTER_EXT_ERR_CLASS_TRIGGER_INVALID = 0x103;
        public const int ROUTER_EXT_ERR_OWNERSHIP_CONFLICT = 0x106;
        public const int ROUTER_EXT_ERR_CONNECTION_NOT_FOUND = 0x107;
        public const int ROUTER_EXT_ERR_INVALID_CONN_TYPE = 0x108;
        public const int ROUTER_EXT_ERR_INVALID_CONN_SIZE = 0x109;
        public const int ROUTER_EXT_ERR_DEVICE_NOT_CONFIGURED = 0x110;
        public const int ROUTER_EXT_ERR_RPI_NOT_SUPPORTED = 0x111;
        public const int ROUTER_EXT_ERR_RPI_VALUE_NOT_ACCEPTABLE = 0x112;
        public const int ROUTER_EXT_ERR_CONNECTION_LIMIT_REACHED = 0x113;
        public const int ROUTER_EXT_ERR_VENDOR_PRODUCT_CODE_MISMATCH = 0x114;
        public const int ROUTER_EXT_ERR_PRODUCT_TYPE_MISMATCH = 0x115;
        public const int ROUTER_EXT_ERR_REVISION_MISMATCH = 0x116;
        public const int ROUTER_EXT_ERR_INVALID_CONN_POINT = 0x117;
        /// <summary>
        /// 280 is 0x118; likewise 290 is 0x122 and 300 is 0x12c further down, all inside the
        /// contiguous run 0x110 to 0x131.
        /// </summary>
        public const int ROUTER_EXT_ERR_INVALID_CONFIG_FORMAT = 280;
        public const int ROUTER_EXT_ERR_NO_CONTROLLING_CONNECTION = 0x119;
        public const int ROUTER_EXT_ERR_TARGET_CONN_LIMIT_REACHED = 0x11a;
        public const int ROUTER_EXT_ERR_RPI_SMALLER_THAN_INHIBIT = 0x11b;
        public const int ROUTER_EXT_ERR_TRANSPORT_CLASS_NOT_SUPPORTED = 0x11c;
        public const int ROUTER_EXT_ERR_PRODUCTION_TRIGGER_NOT_SUPPORTED = 0x11d;
        public const int ROUTER_EXT_ERR_DIRECTION_NOT_SUPPORTED = 0x11e;
        public const int ROUTER_EXT_ERR_INVALID_OT_FIXED_VARIABLE = 0x11f;
        public const int ROUTER_EXT_ERR_INVALID_TO_FIXED_VARIABLE = 0x120;
        public const int ROUTER_EXT_ERR_INVALID_OT_PRIORITY = 0x121;
        public const int ROUTER_EXT_ERR_INVALID_TO_PRIORITY = 290;
        public const int ROUTER_EXT_ERR_INVALID_OT_CONNECTION_TYPE = 0x123;
        public const int ROUTER_EXT_ERR_INVALID_TO_CONNECTION_TYPE = 0x124;
        public const int ROUTER_EXT_ERR_INVALID_OT_REDUNDANT_OWNER = 0x125;
        public const int ROUTER_EXT_ERR_INVALID_CONFIGURATION_SIZE = 0x126;
        public const int ROUTER_EXT_ERR_INVALID_OT_SIZE = 0x127;
        public const int ROUTER_EXT_ERR_INVALID_TO_SIZE = 0x128;
        public const int ROUTER_EXT_ERR_INVALID_CONFIGURATION_PATH = 0x129;
        public const int ROUTER_EXT_ERR_INVALID_CONSUMING_PATH = 0x12a;
        public const int ROUTER_EXT_ERR_INVALID_PRODUCING_PATH = 0x12b;
        public const int ROUTER_EXT_ERR_NO_CONFIGURATION_SYMBOL = 300;
        public const int ROUTER_EXT_ERR_NO_CONSUME_SYMBOL = 0x12d;
        public const int ROUTER_EXT_ERR_NO_PRODUCE_SYMBOL = 0x12e;
        public const int ROUTER_EXT_ERR_INVALID_APP_PATH_COMBINATION = 0x12f;
        public const int ROUTER_EXT_ERR_INCONSISTENT_CONSUME_DATA_FORMAT = 0x130;
        public const int ROUTER_EXT_ERR_INCONSISTENT_PRODUCE_DATA_FORMAT = 0x131;
        /// <summary>
        /// Jumps to the 0x200 band; 0x200 to 0x202 are unnamed.
        /// </summary>
        public const int ROUTER_EXT_ERR_CONNECTION_TIMED_OUT = 0x203;
        public const int ROUTER_EXT_ERR_UNCONNECTED_SEND_TIMED_OUT = 0x204;
        public const int ROUTER_EXT_ERR_PARAMETER_ERROR = 0x205;
        public const int ROUTER_EXT_ERR_MESSAGE_TOO_LARGE = 0x206;
        public const int ROUTER_EXT_ERR_UNCONN_ACK_WITHOUT_REPLY = 0x207;
    }
}
