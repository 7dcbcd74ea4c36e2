/*
 * A start and an end sent as formatted strings; the tests expect dd-MM-yyyy HH:mm.
 */
namespace API.Dtos;
public class ReservationSlotsDto
{
    public string StartDate { get; set; } = string.Empty;
    public string EndDate { get; set; } = string.Empty;
}
