/*
 * A registered car: its plate, make and model, owned through UserId by an Identity User.
 */
namespace API.Models;
public class Car
{
    public Guid Id { get; set; }
    public string LicensePlate { get; set; } = string.Empty;
    public string Make { get; set; } = string.Empty;
    public string Model { get; set; } = string.Empty;
    public string UserId { get; set; } = string.Empty;
    public User? User { get; set; }
}
