/*
 * Sends one plain-text reservation mail over SMTP. The template picks the subject, the body gives
 * the reservation's start, end and cost, and the sender, host and port come from the Smtp section.
 */
using System.Net.Mail;

namespace API.Services;
public class EmailService(IConfiguration configuration)
{
    public async Task SendEmailAsync(EmailMessage email)
    {
        var reservation = email.Payload;
        var subject = email.Template switch
        {
            EmailTemplate.NewReservation => "New reservation",
            EmailTemplate.ProposedReservation => "Reservation proposed",
            EmailTemplate.ApproveReservation => "Reservation approved",
            EmailTemplate.DenyReservation => "Reservation declined",
            _ => "Reservation cancelled",
        };
        var smtp = configuration.GetSection("Smtp");
        // With ClubhouseName set to Clubhouse and the NewReservation template, the subject reads
        // Clubhouse: New reservation, which is the form the tests search for.
        using var message = new MailMessage(smtp["From"]!, email.To.Address, $"{ClubhouseService.ClubhouseName}: {subject}",
            $"{subject}: {reservation.Start:dd-MM-yyyy HH:mm} to {reservation.End:dd-MM-yyyy HH:mm}, cost {reservation.Cost}.");
        using var client = new SmtpClient(smtp["Host"], smtp.GetValue<int>("Port"));
        await client.SendMailAsync(message);
    }
}
