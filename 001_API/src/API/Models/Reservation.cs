/*
 * A stored clubhouse reservation: the owning tenant's Identity id, an optionally loaded Tenant,
 * the time span, cost, capacity and status.
 */
using API.Entities;

namespace API.Models;
public class Reservation
{
    public Guid Id { get; set; }
    public string TenantId { get; set; } = string.Empty;
    public Tenant? Tenant { get; set; }
    public DateTime Start { get; set; }
    public DateTime End { get; set; }
    public decimal Cost { get; set; }
    public int Capacity { get; set; }
    public ReservationStatus Status { get; set; }
}
