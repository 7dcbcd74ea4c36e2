/*
 * Client view of a slot: its level, its name and whether it is available.
 */
namespace API.Dtos;
public class ParkingSlotDto
{
    public int Level { get; set; }
    public string SlotName { get; set; } = string.Empty;
    public bool IsAvailable { get; set; }
}
