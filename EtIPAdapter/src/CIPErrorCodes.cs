/*
 * Names the integer status codes the adapter's request router can report, each paired with a short
 * text through a System.ComponentModel Description attribute that reflection can read back for
 * messages or logs. The values are CIP general status codes, which fit in one byte, plus one
 * marker outside that set for requests still in progress. Because the members are int constants,
 * they can be compared directly with a status value or used as case labels, and the compiler
 * copies each value into the code that uses it.
 */
namespace EtIPAdapter
{
    using System;
    using System.ComponentModel;

    /// <summary>
    /// Holds only constants, and each value appears once, so scanning the fields to map a value
    /// back to its name or Description finds at most one match.
    /// </summary>
    public class CIPErrorCodes
    {
        /// <summary>
        /// Zero is success; every other value here marks a failure or the in-progress marker.
        /// </summary>
        [Description("We done good...")]
        public const int ROUTER_ERROR_SUCCESS = 0;
        [Description("Connection failure")]
        public const int ROUTER_ERROR_FAILURE = 1;
        [Description("Resource(s) unavailable")]
        public const int ROUTER_ERROR_NO_RESOURCE = 2;
        [Description("Obj specific data bad")]
        public const int ROUTER_ERROR_INVALID_PARAMETER_VALUE = 3;
        [Description("Invalid segment type in path")]
        public const int ROUTER_ERROR_INVALID_SEG_TYPE = 4;
        [Description("Invalid segment value in path")]
        public const int ROUTER_ERROR_INVALID_DESTINATION = 5;
        [Description("Not all expected data sent")]
        public const int ROUTER_ERROR_PARTIAL_DATA = 6;
        [Description("Messaging connection lost")]
        public const int ROUTER_ERROR_CONN_LOST = 7;
        [Description("Unimplemented service code")]
        public const int ROUTER_ERROR_BAD_SERVICE = 8;
        [Description("Bad attribute data value")]
        public const int ROUTER_ERROR_BAD_ATTR_DATA = 9;
        [Description("Get/set attr list failed")]
        public const int ROUTER_ERROR_ATTR_LIST_ERROR = 10;
        [Description("Obj already in requested mode")]
        public const int ROUTER_ERROR_ALREADY_IN_REQUESTED_MODE = 11;
        [Description("Obj not in proper mode")]
        public const int ROUTER_ERROR_OBJECT_STATE_CONFLICT = 12;
        [Description("Object already created")]
        public const int ROUTER_ERROR_OBJ_ALREADY_EXISTS = 13;
        [Description("Set of get only attr tried")]
        public const int ROUTER_ERROR_ATTR_NOT_SETTABLE = 14;
        [Description("Insufficient access permission")]
        public const int ROUTER_ERROR_PERMISSION_DENIED = 15;
        [Description("Device not in proper mode")]
        public const int ROUTER_ERROR_DEV_IN_WRONG_STATE = 16;
        /// <summary>
        /// Numbering switches from decimal to hex here with no gap: 0x11 is 17, following 16 above.
        /// </summary>
        [Description("Response packet too large")]
        public const int ROUTER_ERROR_REPLY_DATA_TOO_LARGE = 0x11;
        [Description("Primitive value will fragment")]
        public const int ROUTER_ERROR_FRAGMENT_PRIMITIVE = 0x12;
        [Description("Goldilocks complaint #1")]
        public const int ROUTER_ERROR_NOT_ENOUGH_DATA = 0x13;
        /// <summary>
        /// Written in decimal but part of the hex run: 20 is 0x14, between 0x13 and 0x15.
        /// </summary>
        [Description("Attribute is undefined")]
        public const int ROUTER_ERROR_ATTR_NOT_SUPPORTED = 20;
        [Description("Goldilocks complaint #2")]
        public const int ROUTER_ERROR_TOO_MUCH_DATA = 0x15;
        [Description("Non-existant object specified")]
        public const int ROUTER_ERROR_OBJ_DOES_NOT_EXIST = 0x16;
        [Description("Fragmentation not active")]
        public const int ROUTER_ERROR_NO_FRAGMENTATION = 0x17;
        [Description("Attr data not previously saved")]
        public const int ROUTER_ERROR_DATA_NOT_SAVED = 0x18;
        [Description("Attr data not saved this time")]
        public const int ROUTER_ERROR_DATA_WRITE_FAILURE = 0x19;
        [Description("Routing failure on request")]
        public const int ROUTER_ERROR_REQUEST_TOO_LARGE = 0x1a;
        [Description("Routing failure on response")]
        public const int ROUTER_ERROR_RESPONSE_TOO_LARGE = 0x1b;
        [Description("Attr data not found in list")]
        public const int ROUTER_ERROR_MISSING_LIST_DATA = 0x1c;
        [Description("Returned list of attr with status")]
        public const int ROUTER_ERROR_INVALID_LIST_STATUS = 0x1d;
        /// <summary>
        /// 30 is 0x1e, so the run from 0x15 through 0x22 stays contiguous.
        /// </summary>
        [Description("Embedded service failed")]
        public const int ROUTER_ERROR_SERVICE_ERROR = 30;
        [Description("Vendor specific error")]
        public const int ROUTER_ERROR_VENDOR_SPECIFIC = 0x1f;
        [Description("Invalid parameter")]
        public const int ROUTER_ERROR_INVALID_PARAMETER = 0x20;
        [Description("Write once previously done")]
        public const int ROUTER_ERROR_WRITE_ONCE_FAILURE = 0x21;
        [Description("Invalid reply received")]
        public const int ROUTER_ERROR_INVALID_REPLY = 0x22;
        /// <summary>
        /// Values 0x23 and 0x24 have no constant, so a status carrying either has no name or
        /// Description here.
        /// </summary>
        [Description("Electronic key in path failed")]
        public const int ROUTER_ERROR_BAD_KEY_IN_PATH = 0x25;
        [Description("Invalid path size")]
        public const int ROUTER_ERROR_BAD_PATH_SIZE = 0x26;
        [Description("Cannot set attr at this time")]
        public const int ROUTER_ERROR_UNEXPECTED_ATTR = 0x27;
        /// <summary>
        /// 40 is 0x28; 0x2a is skipped before the Modbus entry.
        /// </summary>
        [Description("Member ID in list nonexistant")]
        public const int ROUTER_ERROR_INVALID_MEMBER = 40;
        [Description("Cannot set value of member")]
        public const int ROUTER_ERROR_MEMBER_NOT_SETTABLE = 0x29;
        [Description("Unhandled Modbus Error")]
        public const int ROUTER_ERROR_UNKNOWN_MODBUS_ERROR = 0x2b;
        [Description("Error in encapsulation header")]
        public const int ROUTER_ERROR_ENCAP_PROTOCOL = 0x6a;
        /// <summary>
        /// 0xff is the top one-byte value and lies far above the other codes, so it cannot collide
        /// with them; as its Description says, it marks a request not yet finished rather than a
        /// reported result.
        /// </summary>
        [Description("Special marker to indicate we haven't finished processing the request yet")]
        public const int ROUTER_ERROR_STILL_PROCESSING = 0xff;
    }
}
