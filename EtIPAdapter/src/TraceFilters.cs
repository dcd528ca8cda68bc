/*
 * Defines bit flags for tracing: levels are byte bits combined by OR, so TRACE_LEVEL_ALL 0x1f is
 * all five, while ushort types use low bits for message categories and the high byte for traffic
 * direction.
 */
namespace EtIPAdapter
{
    public class TraceFilters
    {
        public const ushort TRACE_TYPE_TCP_IN = 0x100;
        public const ushort TRACE_TYPE_TCP_OUT = 0x200;
        public const ushort TRACE_TYPE_UDP_IN = 0x400;
        public const ushort TRACE_TYPE_UDP_OUT = 0x800;
        public const ushort TRACE_TYPE_BCAST_IN = 0x1000;
        public const ushort TRACE_TYPE_BCAST_OUT = 0x2000;
        /// <summary>
        /// Masking with 0xff00 keeps only the traffic bits, e.g. 0x0501 &amp; 0xff00 gives 0x0500.
        /// </summary>
        public const ushort TRACE_TYPE_DATA_FILTER = 0xff00;
        public const byte TRACE_LEVEL_ERROR = 1;
        public const byte TRACE_LEVEL_WARNING = 2;
        public const byte TRACE_LEVEL_NOTICE = 4;
        public const byte TRACE_LEVEL_DATA = 8;
        public const byte TRACE_LEVEL_USER = 0x10;
        public const byte TRACE_LEVEL_ALL = 0x1f;
        public const byte TRACE_LEVEL_NONE = 0;
        public const ushort TRACE_TYPE_MSG = 1;
        public const ushort TRACE_TYPE_CONNECTION = 2;
        public const ushort TRACE_TYPE_SESSION = 4;
        public const ushort TRACE_TYPE_EXPLICIT = 8;
        public const ushort TRACE_TYPE_ALL = 0xffff;
        public const ushort TRACE_TYPE_NONE = 0;
    }
}
