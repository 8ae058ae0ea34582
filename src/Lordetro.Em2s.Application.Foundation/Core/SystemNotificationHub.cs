using Microsoft.AspNetCore.SignalR;

namespace Lordetro.Em2s.Application.Foundation.Core
{
    /// <summary>
    /// Represents a hub for sending system notification messages to connected clients using SignalR.
    /// </summary>
    public class SystemNotificationHub : Hub
    {
        // currently we wont receive messages, we just send message to client from here
    }
}
