/*
 * One mail to send: its template, its recipient and the reservation it reports.
 */
using API.Models;

namespace API.Services;
public class EmailMessage
{
    public EmailTemplate Template { get; set; }
    public EmailRecipient To { get; set; } = null!;
    public Reservation Payload { get; set; } = null!;
}
