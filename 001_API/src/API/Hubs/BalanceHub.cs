/*
 * SignalR hub with no methods of its own; the server pushes to its clients through an injected hub
 * context.
 */
using Microsoft.AspNetCore.SignalR;

namespace API.Hubs;
public class BalanceHub : Hub<INotificationClient>
{
}
