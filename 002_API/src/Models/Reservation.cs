/*
 * A parking reservation holding a slot, a car and a user over a time span, with a status. The
 * navigations are declared non-null but stay unloaded unless a query includes them.
 */
namespace API.Models;
public class Reservation
{
    public Guid Id { get; set; }
    public DateTime ReservationTime { get; set; }
    public DateTime EndTime { get; set; }
    public ReservationStatus Status { get; set; }
    public Guid ParkingSlotId { get; set; }
    public ParkingSlot ParkingSlot { get; set; } = null!;
    public Guid CarId { get; set; }
    public Car Car { get; set; } = null!;
    public string UserId { get; set; } = string.Empty;
    public User User { get; set; } = null!;
}
