/*
 * Credentials posted to the login endpoint; both default to empty strings.
 */
namespace API.Dtos;
public class LoginDto
{
    public string Email { get; set; } = string.Empty;
    public string Password { get; set; } = string.Empty;
}
