/*
 * One stay of a licence plate in a slot: entry time, an optional exit time and a paid flag.
 */
namespace API.Models;
public class ParkingSession
{
    public Guid Id { get; set; }
    public string LicensePlate { get; set; } = string.Empty;
    public DateTime EntryTime { get; set; }
    public DateTime? ExitTime { get; set; }
    public bool IsPaid { get; set; }
    public Guid ParkingSlotId { get; set; }
    public ParkingSlot ParkingSlot { get; set; } = null!;
}
