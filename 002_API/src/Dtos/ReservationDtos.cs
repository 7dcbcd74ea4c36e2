/*
 * Parking reservation requests: booking a slot for a car over a time span, and approving or
 * cancelling a reservation by its id.
 */
namespace API.Dtos;
public class ReservationDto
{
    public Guid SlotId { get; set; }
    public Guid CarId { get; set; }
    public DateTime ReservationTime { get; set; }
    public DateTime EndTime { get; set; }
}

public class ApproveReservationDto
{
    public Guid ReservationId { get; set; }
    public bool IsApproved { get; set; }
}

public class CancelReservationDto
{
    public Guid ReservationId { get; set; }
}
