/*
 * Copies the ClubhouseName setting, or an empty string when it is unset, into a static property
 * that EmailService puts before every mail subject.
 */
namespace API.Services;
public class ClubhouseService(IConfiguration configuration)
{
    public static string ClubhouseName { get; private set; } = string.Empty;

    public Task SetUpClubhouseName()
    {
        ClubhouseName = configuration["ClubhouseName"] ?? string.Empty;
        return Task.CompletedTask;
    }
}
