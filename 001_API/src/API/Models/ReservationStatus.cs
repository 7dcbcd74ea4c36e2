/*
 * Reservation lifecycle states; Proposed is zero, the enum's default.
 */
namespace API.Models;
public enum ReservationStatus
{
    Proposed,
    Accepted,
    Declined,
    Cancelled
}
