using System.Net.Mail;

namespace API.Services;
public class EventPipelineFactory(IConfiguration configuration)
{
    public async Task RunAsync(Event @event)
    {
        var reservation = @event.Payload;
        var subject = @event.Template switch
        {
            EmailTemplate.NewReservation => "New reservation",
            EmailTemplate.ProposedReservation => "Reservation proposed",
            EmailTemplate.ApproveReservation => "Reservation approved",
            EmailTemplate.DenyReservation => "Reservation declined",
            _ => "Reservation cancelled",
        };
        var smtp = configuration.GetSection("Smtp");
        using var message = new MailMessage(smtp["From"]!, @event.To.Address, $"{ClubhouseService.ClubhouseName}: {subject}",
            $"{subject}: {reservation.Start:dd-MM-yyyy HH:mm} to {reservation.End:dd-MM-yyyy HH:mm}, cost {reservation.Cost}.");
        using var client = new SmtpClient(smtp["Host"], smtp.GetValue<int>("Port"));
        await client.SendMailAsync(message);
    }
}
