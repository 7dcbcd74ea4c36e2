/*
 * A named slot on a level, with separate availability and occupancy flags.
 */
namespace API.Models;
public class ParkingSlot
{
    public Guid Id { get; set; }
    public int Level { get; set; }
    public string SlotName { get; set; } = string.Empty;
    public bool IsAvailable { get; set; }
    public bool IsOccupied { get; set; }
}
