/*
 * Untyped SignalR hub with no methods of its own, mapped at /parkingSessionHub.
 */
using Microsoft.AspNetCore.SignalR;

namespace API.Hubs;
public class ParkingSessionHub : Hub
{
}
