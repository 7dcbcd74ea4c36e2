/*
 * Client-facing reservation without its tenant; AutoMapper maps it both ways to Reservation by
 * matching property names.
 */
using API.Models;

namespace API.Dtos;
public class ReservationDto
{
    public Guid Id { get; set; }
    public DateTime Start { get; set; }
    public DateTime End { get; set; }
    public decimal Cost { get; set; }
    public int Capacity { get; set; }
    public ReservationStatus Status { get; set; }
}
