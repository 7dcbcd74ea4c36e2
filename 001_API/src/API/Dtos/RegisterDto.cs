/*
 * Tenant sign-up request. The register endpoint copies each field except Password onto a new
 * Tenant and passes Password to Identity separately.
 */
namespace API.Dtos;
public class RegisterDto
{
    public string FirstName { get; set; } = string.Empty;
    public string LastName { get; set; } = string.Empty;
    public string Email { get; set; } = string.Empty;
    public string Password { get; set; } = string.Empty;
    public string HoaNumber { get; set; } = string.Empty;
    public string HouseNumber { get; set; } = string.Empty;
    public string PhoneNumber { get; set; } = string.Empty;
}
