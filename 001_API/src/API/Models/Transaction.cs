/*
 * Ledger row for one reservation event; the tests expect a proposal to record a negative cost.
 */
namespace API.Models;
public class Transaction
{
    public Guid Id { get; set; }
    public TransactionActions Action { get; set; }
    public decimal Cost { get; set; }
    public Guid ReservationId { get; set; }
    public DateTime CreatedAt { get; set; }
    public string TenantId { get; set; } = string.Empty;
}
