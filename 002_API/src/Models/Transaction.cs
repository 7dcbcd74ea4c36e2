/*
 * A payment of an amount on a date, tied to one parking session.
 */
namespace API.Models;
public class Transaction
{
    public Guid Id { get; set; }
    public decimal Amount { get; set; }
    public DateTime TransactionDate { get; set; }
    public Guid ParkingSessionId { get; set; }
    public ParkingSession ParkingSession { get; set; } = null!;
}
