/*
 * A general reply that carries a message and a success flag.
 */
namespace API.Dtos;
public class BasicResponseDto
{
    public string Message { get; set; } = string.Empty;
    public bool Success { get; set; }
}
