/*
 * Names the one-byte CIP service codes that select which operation a request performs on an
 * object, typed as byte so they can be stored in a byte without a cast.
 */
namespace EtIPAdapter
{
    public class CIPServices
    {
        public const byte SVC_GET_ATTR_ALL = 1;
        public const byte SVC_SET_ATTR_ALL = 2;
        public const byte SVC_GET_ATTR_LIST = 3;
        public const byte SVC_SET_ATTR_LIST = 4;
        public const byte SVC_RESET = 5;
        public const byte SVC_START = 6;
        public const byte SVC_STOP = 7;
        public const byte SVC_CREATE = 8;
        public const byte SVC_DELETE = 9;
        public const byte SVC_MULTIPLE_SVC_REQUEST = 10;
        /// <summary>
        /// 13 and 14 are 0x0d and 0x0e; 0x0b, 0x0c and 0x0f have no name.
        /// </summary>
        public const byte SVC_APPLY_ATTRIBUTES = 13;
        public const byte SVC_GET_ATTR_SINGLE = 14;
        public const byte SVC_SET_ATTR_SINGLE = 0x10;
        public const byte SVC_FIND_NEXT_OBJ_INST = 0x11;
        public const byte SVC_RESTORE = 0x15;
        public const byte SVC_SAVE = 0x16;
        public const byte SVC_NO_OP = 0x17;
        public const byte SVC_GET_MEMBER = 0x18;
        public const byte SVC_SET_MEMBER = 0x19;
        public const byte SVC_INSERT_MEMBER = 0x1a;
        public const byte SVC_REMOVE_MEMBER = 0x1b;
        /// <summary>
        /// These two sit far above the rest, at 0x4c and 0x4d.
        /// </summary>
        public const byte SVC_CIP_DATA_TABLE_READ = 0x4c;
        public const byte SVC_CIP_DATA_TABLE_WRITE = 0x4d;
    }
}
