/*
 * Parking sign-up and car registration bodies. RegisterDto fields map onto User, and CarDto fields
 * map onto a Car owned by the caller.
 */
namespace API.Dtos;
public class RegisterDto
{
    public string FullName { get; set; } = string.Empty;
    public string Email { get; set; } = string.Empty;
    public string PhoneNumber { get; set; } = string.Empty;
    public string Password { get; set; } = string.Empty;
}

public class CarDto
{
    public string LicensePlate { get; set; } = string.Empty;
    public string Make { get; set; } = string.Empty;
    public string Model { get; set; } = string.Empty;
}
