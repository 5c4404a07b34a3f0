/*
 * Packet type codes running from 0 to 6, Open through Noop.
 */
namespace TeldaDor.ServicePart.Monitor.TinySio {
    public enum PacketType {
        Open = 0,
        Close = 1,
        Ping = 2,
        Pong = 3,
        Message = 4,
        Upgrade = 5,
        Noop = 6
    }
}
