/*
 * Four message codes, numbered 1 through 4 in declaration order.
 */
namespace SeldeBex
{
    public enum NetIdentMsgType { NETIDENTIDENTIFYREQ = 1, NETIDENTIDENTIFYREPLY, NETIDENTSETADDRREQ, NETIDENTSETADDRREPLY };
}
