/*
 * Declares the shared enums and data structs of the EtIPAdapter namespace. They carry connection
 * states, configuration choices, event codes, statistics, identity records and request/response
 * buffers. The enums attach human-readable text through
 * System.ComponentModel.DescriptionAttribute, which reflection or TypeDescriptor can read back.
 * The structs use MarshalAs attributes to fix every string and array to a constant length, so each
 * struct has one unmanaged size when interop marshals it. Nested structs are laid out inline
 * inside their parent when marshalled: EtIPDeviceID inside EtIPListIdentityInfo, STRINGI inside
 * EtIPIdentityInfo, and EPATH inside EtIPEPATHObjectRequest. No methods or shared state are
 * declared here.
 */
namespace EtIPAdapter
{
    using System.ComponentModel;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Members take implicit values IdleFlag = 0, RunFlag = 1 and UnknownRunIdleFlag = 2. The first
    /// two match the 1 = Run, 0 = Idle convention in the
    /// NM_INCOMING_CONNECTION_RUN_IDLE_FLAG_CHANGED description, and 2 lies outside that pair.
    /// </summary>
    public enum EtIPConnectionRunIdleFlag
    {
        IdleFlag,
        RunFlag,
        UnknownRunIdleFlag
    }

    /// <summary>
    /// Values are implicit, 0 for ConnectionNonExistent through 6 for ConnectionClosing in
    /// declaration order. Inserting or reordering members changes the integer behind every later
    /// name, and any stored or exchanged number would then map to a different state.
    /// </summary>
    public enum EtIPConnectionState
    {
        [Description("Connection is not instantiated")]
        ConnectionNonExistent,
        [Description("In the process of opening a new connection")]
        ConnectionConfiguring,
        [Description("This status will never be assigned since Connection object services are not supported")]
        ConnectionWaitingForID,
        [Description("Connection is active")]
        ConnectionEstablished,
        [Description("Connection has timed out; will stay in this state at least for some time if iWatchdogTimeoutAction is set to TimeoutManualReset or TimeoutDelayAutoReset.")]
        ConnectionTimedOut,
        [Description("Connection is about to be deleted and waiting for child connections to be closed first.")]
        ConnectionDeferredDelete,
        [Description("In the process of closing the connection")]
        ConnectionClosing
    }

    /// <summary>
    /// Every field is uint, ushort or float, all blittable. The struct therefore needs no MarshalAs
    /// attributes and keeps the default sequential field order with natural alignment.
    /// </summary>
    public struct EtIPConnectionStats
    {
        public uint lSendPackets;
        public uint lRcvdPackets;
        public float fSendAPI;
        public float fRcvdAPI;
        public uint lMaxSendDelay;
        public uint lMaxRcvdDelay;
        public uint lLostPackets;
        public ushort iSendPacketError;
        public ushort iRcvdPacketError;
        public ushort iNumTimeouts;
        public ushort iNumErrors;
        public uint lLastRcvdTimestamp;
        public uint lLastSendTimestamp;
        public uint lSendBytes;
        public uint lRcvdBytes;
    }

    /// <summary>
    /// PointToPoint is 0x4000 and Multicast is 0x2000, each a single distinct bit. NullConnType is
    /// 0, which is also default(EtIPConnectionType), so an unassigned field of this type reads as
    /// NullConnType.
    /// </summary>
    public enum EtIPConnectionType
    {
        [Description("Should be always used for Originator to Target transports")]
        PointToPoint = 16384,
        [Description("Could be used for Target to Originator transports")]
        Multicast = 8192,
        [Description("Null connection type")]
        NullConnType = 0
    }

    /// <summary>
    /// Holds only blittable fields, five in all. EtIPListIdentityInfo embeds it by value as
    /// deviceId, so its fields sit inline inside that struct's unmanaged layout.
    /// </summary>
    public struct EtIPDeviceID
    {
        public ushort iVendorID;
        public ushort iProductType;
        public ushort iProductCode;
        public byte bMajorRevision;
        public byte bMinorRevision;
    }

    public struct EPATH
    {
    }

    /// <summary>
    /// networkPath is a ByValTStr of 256, which holds at most 255 characters plus the terminating
    /// null. Longer strings are cut when marshalled.
    /// </summary>
    public struct EtIPEPATHObjectRequest
    {
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst=256)]
        public string networkPath;
        public byte bService;
        public EPATH ePATH;
        /// <summary>
        /// A ByValArray field must hold exactly SizeConst elements when the struct is marshalled to
        /// unmanaged memory. Allocate it as new byte[1502], because an array of another length
        /// makes the marshaller throw.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst=1502)]
        public byte[] requestData;
        public ushort iDataSize;
        public uint lExplicitMessageTimeout;
        public uint lHostIPAddr;
    }

    /// <summary>
    /// The first four fields match EtIPObjectResponse in type, order and fixed sizes, so both
    /// structs begin with the same unmanaged layout. errorDescription is 0x200 = 512 characters
    /// including its terminator.
    /// </summary>
    public struct EtIPErrorInfo
    {
        public byte bGeneralStatus;
        public ushort iExtendedStatus;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst=0x200)]
        public string errorDescription;
        /// <summary>
        /// 0x2ef is 751 elements of two bytes each, a 751 × 2 = 1502 byte buffer. That equals the
        /// byte length of the request and response data buffers.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst=0x2ef)]
        public ushort[] extendedStatusData;
        public ushort iExtendedStatusDataSize;
    }

    public struct EtIPIdentityInfo
    {
        /// <summary>
        /// 0x21 = 33 matches the SizeConst literals on productName here and in
        /// EtIPListIdentityInfo. Those attributes repeat the literal instead of naming this
        /// constant, so a change to one must be copied to the others by hand. With the terminator,
        /// product names hold at most 32 characters.
        /// </summary>
        public const int MAX_PRODUCT_NAME_SIZE = 0x21;
        public ushort iVendor;
        public ushort iProductType;
        public ushort iProductCode;
        public byte bMajorRevision;
        public byte bMinorRevision;
        public ushort iStatus;
        public uint lSerialNumber;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst=0x21)]
        public string productName;
        public byte bUseApplicationStatus;
        /// <summary>
        /// Each of the three STRINGI fields is laid out inline, adding its full fixed-size buffer
        /// (264 bytes under natural alignment) to this struct every time.
        /// </summary>
        public STRINGI szUserName;
        public STRINGI szUserDescription;
        public STRINGI szUserLocation;
    }

    public struct EtIPInternalConnectionConfig
    {
        private uint lProducingCID;
        private uint lConsumingCID;
        private uint lProducingIP;
        private uint lConsumingIP;
        private ushort lProducingPort;
        private ushort lConsumingPort;
        private uint lProducingConnectionParams;
        private uint lConsumingConnectionParams;
        private ushort iConnectionSerialNbr;
        private ushort iOrigVendorID;
        private uint lOrigDeviceSerialNbr;
    }

    /// <summary>
    /// lID is a signed int, while the address and serial fields beside it are unsigned. productName
    /// uses the same 33-character ByValTStr buffer as EtIPIdentityInfo.
    /// </summary>
    public struct EtIPListIdentityInfo
    {
        public int lID;
        public uint lIPAddress;
        public uint lHostAddress;
        public EtIPDeviceID deviceId;
        public ushort iStatus;
        public uint lSerialNumber;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst=0x21)]
        public string productName;
        public byte bTargetState;
    }

    /// <summary>
    /// Implicit values run from 0 for NetworkStatusOff to 5 for NetworkStatusFlashingGreenRed.
    /// Reordering the members would remap those integers.
    /// </summary>
    public enum EtIPNetworkStatus
    {
        [Description("No power or no IP (claimed) address")]
        NetworkStatusOff,
        [Description("No connections")]
        NetworkStatusFlashingGreen,
        [Description("At least 1 connection")]
        NetworkStatusGreen,
        [Description("One or more connections have timed out")]
        NetworkStatusFlashingRed,
        [Description("Duplicate IP address")]
        NetworkStatusRed,
        [Description("Selftest")]
        NetworkStatusFlashingGreenRed
    }

    /// <summary>
    /// Sequential is already the default for C# structs, so the attribute only makes the order
    /// explicit. Under natural alignment bService sits at offset 0 followed by 3 padding bytes. The
    /// four uints then sit at offsets 4, 8, 12 and 16, giving a 20-byte struct.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct EtIPObjectRegisterType
    {
        public byte bService;
        public uint iClass;
        public uint iInstance;
        public uint iAttribute;
        public uint iMember;
    }

    /// <summary>
    /// Values are 0, 0x10 and 0x20, so Cyclic is the default for an unassigned field.
    /// </summary>
    public enum EtIPTransportType
    {
        [Description("Produce and consume cyclicly on the connection")]
        Cyclic = 0,
        [Description("Produce and consume on the state change as well as cyclicly to keep the connection open")]
        ChangeOfState = 0x10,
        [Description("Treat the same as ChangeOfState")]
        ApplicationTriggered = 0x20
    }

    public enum EtIPWatchdogTimeoutAction
    {
        [Description("Immediately Delete connection on watchdog timeout")]
        TimeoutAutoDelete,
        [Description("Delete connection after child connections are closed.")]
        TimeoutDeferredDelete,
        [Description("Immediately attempt to reconnect on watchdog timeout")]
        TimeoutAutoReset,
        [Description("Attempt to reconnect after predetermined delay period")]
        TimeoutDelayAutoReset,
        [Description("Wait in time out state until the user calls EtIPResetConnection")]
        TimeoutManualReset
    }

    /// <summary>
    /// Codes fall in three bands: 1–15 for connection and assembly events, 100–109 for request and
    /// client events, and 200–210 for resource and startup failures. Some entries are written in
    /// hex, for example 0x65 = 101 and 0xd1 = 209. Casting an integer outside the listed values
    /// still yields an EtIPEventType-free enum value of this type, but Enum.IsDefined returns false
    /// for it and ToString prints only the number.
    /// </summary>
    public enum LogEventType
    {
        [Description("New connection successfully established")]
        NM_CONNECTION_ESTABLISHED = 1,
        [Description("Connection establishment failed. Target is offline.")]
        NM_CONN_CONFIG_FAILED_INVALID_NETWORK_PATH = 2,
        [Description("Connection establishment failed. Target is online but did not respond to the connection request.")]
        NM_CONN_CONFIG_FAILED_NO_RESPONSE = 3,
        [Description("Connection establishment failed. Target responded with an error response. Use EtIPGetConnectionErrorInfo() function to get error details.")]
        NM_CONN_CONFIG_FAILED_ERROR_RESPONSE = 4,
        [Description("Active connection timed out. iWatchdogTimeoutAction member of the connection configuration will determine the associated action")]
        NM_CONNECTION_TIMED_OUT = 5,
        [Description("Connection closed based either on the local or remote request")]
        NM_CONNECTION_CLOSED = 6,
        [Description("Run Idle flag changed for the incoming I/O connection. Param1 contains connection instance. Param2 contains the new flag (1 - Run, 0 - Idle).")]
        NM_INCOMING_CONNECTION_RUN_IDLE_FLAG_CHANGED = 7,
        [Description("New data received for the specified assembly instance. Param1 contains assembly instance.")]
        NM_ASSEMBLY_NEW_INSTANCE_DATA = 8,
        [Description("New data received for the specified assembly member. Param1 contains assembly instance. Param2 contains instance member.")]
        NM_ASSEMBLY_NEW_MEMBER_DATA = 9,
        [Description("New input data received for the scanner connection. Param1 contains connection instance.")]
        NM_CONNECTION_NEW_INPUT_SCANNER_DATA = 10,
        [Description("New connection received.  Waiting for application to verify validity")]
        NM_CONNECTION_VERIFICATION = 11,
        [Description("Connection successfully reconfigured (successful NULL Forward Open)")]
        NM_CONNECTION_RECONFIGURED = 12,
        [Description("Redundant connection's data now being used.  Param1 contains 'master' connection instance. Param2 contains associated connection")]
        NM_INCOMING_CONNECTION_REDUNDANT_MASTER_CHANGED = 13,
        [Description("Ready Ownership Output value changed for the incoming I/O connection. Param1 contains connection instance. Param2 contains the new value.")]
        NM_INCOMING_CONNECTION_ROO_VALUE_CHANGED = 14,
        [Description("No redundant owner 'master' for associated redundant connections")]
        NM_INCOMING_CONNECTION_NO_REDUNDANT_MASTER = 15,
        /// <summary>
        /// Written in decimal, then the band continues in hex from 0x65 = 101 up to 0x6d = 109.
        /// </summary>
        [Description("Response received on the previously sent request")]
        NM_REQUEST_RESPONSE_RECEIVED = 100,
        [Description("Unable to connect to the path specified in the request")]
        NM_REQUEST_FAILED_INVALID_NETWORK_PATH = 0x65,
        [Description("Request timed out - response never received.")]
        NM_REQUEST_TIMED_OUT = 0x66,
        [Description("Request received for the object registered for the client application processing")]
        NM_CLIENT_OBJECT_REQUEST_RECEIVED = 0x67,
        [Description("Detected change in the response received on the previously established Class3 connection")]
        NM_NEW_CLASS3_RESPONSE = 0x68,
        [Description("Request received for the PCCC object")]
        NM_CLIENT_PCCC_REQUEST_RECEIVED = 0x69,
        [Description("Response received for previously send List Identity broadcast")]
        NM_NEW_LIST_IDENTITY_RESPONSE = 0x6a,
        [Description("Identity Reset was received. Second parameter is Instance being reset. Third parameter is reset type")]
        NM_ID_RESET = 0x6b,
        [Description("Request received from a path targeted at the backplane")]
        NM_BACKPLANE_REQUEST_RECEIVED = 0x6c,
        [Description("Network LED status has changed.  Second parameter is the new LED state")]
        NM_NETWORK_LED_CHANGE = 0x6d,
        /// <summary>
        /// The failure band starts at decimal 200, continues in hex 0xc9 = 201 through 0xd1 = 209,
        /// and ends at decimal 210.
        /// </summary>
        [Description("Out of available memory.")]
        NM_OUT_OF_MEMORY = 200,
        [Description("Unable to initialize Windows Sockets library.")]
        NM_UNABLE_INTIALIZE_WINSOCK = 0xc9,
        [Description("Unable to start a thread")]
        NM_UNABLE_START_THREAD = 0xca,
        [Description("Received an error when using Windows Sockets library functions")]
        NM_ERROR_USING_WINSOCK = 0xcb,
        [Description("Error encountered when setting the socket to non-blocking mode")]
        NM_ERROR_SETTING_SOCKET_TO_NONBLOCKING = 0xcc,
        [Description("Error encountered when creating mutex")]
        NM_ERROR_CREATING_SEMAPHORE = 0xcd,
        [Description("Number of network peers exceeded MAX_SESSIONS constant")]
        NM_SESSION_COUNT_LIMIT_REACHED = 0xce,
        [Description("Number of connections exceeded MAX_CONNECTIONS limit")]
        NM_CONNECTION_COUNT_LIMIT_REACHED = 0xcf,
        [Description("Number of outstanding object requests exceeded MAX_REQUESTS limit")]
        NM_PENDING_REQUESTS_LIMIT_REACHED = 0xd0,
        [Description("Number of outstanding multiple service requests exceeded MAX_REQUEST_GROUPS limit")]
        NM_PENDING_REQUEST_GROUPS_LIMIT_REACHED = 0xd1,
        [Description("Cannot initialize Modbus stack")]
        NM_ERROR_UNABLE_START_MODBUS = 210
    }

    /// <summary>
    /// Carries the same bService/iClass/iInstance/iAttribute/iMember fields as
    /// EtIPObjectRegisterType, plus two 256-character ByValTStr strings and a 1502-byte data
    /// buffer. requestData must be allocated at exactly 1502 elements before marshalling.
    /// </summary>
    public struct EtIPObjectRequest
    {
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst=256)]
        public string networkPath;
        public byte bService;
        public uint iClass;
        public uint iInstance;
        public uint iAttribute;
        public uint iMember;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst=256)]
        public string requestTag;
        public ushort iTagSize;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst=1502)]
        public byte[] requestData;
        public ushort iDataSize;
        public uint lExplicitMessageTimeout;
        public uint lHostIPAddr;
    }

    /// <summary>
    /// 0x5de = 1502, so responseData has the same capacity as requestData in the request structs.
    /// The error fields before it mirror EtIPErrorInfo.
    /// </summary>
    public struct EtIPObjectResponse
    {
        public byte bGeneralStatus;
        public ushort iExtendedStatus;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst=0x200)]
        public string errorDescription;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst=0x5de)]
        public byte[] responseData;
        public ushort iDataSize;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst=0x2ef)]
        public ushort[] extendedStatusData;
        public ushort iExtendedStatusDataSize;
    }

    /// <summary>
    /// Both byte buffers are 0xf4 = 244 elements and must be allocated at that length before
    /// marshalling. iRequesterIDDataSize is a byte (0–255), which covers 244, while iDataSize is a
    /// ushort.
    /// </summary>
    public struct EtIPPCCCRequest
    {
        public uint lNetworkAddr;
        public byte bCommand;
        public byte bExtCommand;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst=0xf4)]
        public byte[] requestData;
        public ushort iDataSize;
        public byte bHasRequestorIDData;
        public ushort iVendorId;
        public uint lSerialNumber;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst=0xf4)]
        public byte[] requesterIDData;
        public byte iRequesterIDDataSize;
        public uint lExplicitMessageTimeout;
        public uint lHostIPAddr;
    }

    /// <summary>
    /// responseData is fixed at 0xf4 = 244 bytes, the same capacity as the request's requestData.
    /// </summary>
    public struct EtIPPCCCResponse
    {
        public byte bError;
        public byte bExtStatus;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst=0xf4)]
        public byte[] responseData;
        public ushort iDataSize;
    }

    /// <summary>
    /// Entirely blittable, mixing ushort counters for connections and failures with uint counters
    /// for message totals. Each field's range is bounded by its type, for example 65535 for the
    /// ushort fields.
    /// </summary>
    public struct EtIPSystemStats
    {
        public ushort iMaxActiveIOConnections;
        public ushort iNumCurrentIOConnections;
        public ushort iMaxActiveExplicitConnections;
        public ushort iNumCurrentExplicitConnections;
        public ushort iNumFailedConnections;
        public ushort iNumTimedOutConnections;
        public ushort iNumTCPConnectionsUsed;
        public ushort iNumCurrentTCPConnections;
        public uint iNumSuccessfulSentIOMessages;
        public uint iNumSuccessfulRecvIOMessages;
        public ushort iNumFailedSentIOMessages;
        public ushort iNumFailedRecvIOMessages;
        public uint iNumSentClass3Messages;
        public uint iNumRecvClass3Messages;
        public uint iNumSentUCMMMessages;
        public uint iNumRecvUCMMMessages;
    }

    /// <summary>
    /// Under natural alignment aLang takes offsets 0–2 and bEPATH offset 3. iCharacterSet sits at
    /// 4–5, bLength at 6, and stringData at 7–262, and the total is rounded up to 264 for the
    /// ushort's 2-byte alignment. bLength is a byte, so it can express at most 255 of the 256
    /// stringData slots.
    /// </summary>
    public struct STRINGI
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst=3)]
        public byte[] aLang;
        public byte bEPATH;
        public ushort iCharacterSet;
        public byte bLength;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst=0x100)]
        public byte[] stringData;
    }
}
