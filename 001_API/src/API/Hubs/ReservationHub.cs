/*
 * SignalR hub with no methods of its own; reservation notifications reach its clients through a
 * hub context.
 */
using Microsoft.AspNetCore.SignalR;

namespace API.Hubs;
public class ReservationHub : Hub<INotificationClient>
{
}
