namespace API.Models;

/// <summary>
/// Stored by its numeric value by default, so reordering members changes what existing rows mean.
/// </summary>
public enum ReservationStatus
{
    Proposed,
    Accepted,
    Declined,
    Cancelled
}
