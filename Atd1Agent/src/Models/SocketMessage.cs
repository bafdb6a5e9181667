/*
 * Carries an event name and an untyped payload exchanged over the socket.
 */
namespace Atd1Agent.Models
{
    /// <summary>
    /// AtdSocketで送受信するデータ
    /// </summary>
    public class SocketMessage
    {
        public string Event { get; set; }
        public object data { get; set; }

        public SocketMessage() { }
    }
}
