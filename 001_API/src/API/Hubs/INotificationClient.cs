/*
 * Strongly typed client contract: the server calls ReceiveNotification with a text message.
 */
namespace API.Hubs;
public interface INotificationClient
{
    Task ReceiveNotification(string message);
}
