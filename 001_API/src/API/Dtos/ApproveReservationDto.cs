/*
 * Request body naming a reservation and whether to approve or decline it.
 */
namespace API.Dtos;
public class ApproveReservationDto
{
    public Guid ReservationId { get; set; }
    public bool IsApproved { get; set; }
}
