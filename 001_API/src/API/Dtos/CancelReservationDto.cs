/*
 * Request body naming, by id, the reservation to cancel.
 */
namespace API.Dtos;
public class CancelReservationDto
{
    public Guid ReservationId { get; set; }
}
