namespace API.Services;
public class DomainStack(IConfiguration configuration)
{
    public static string ClubhouseName { get; private set; } = string.Empty;

    public Task SetUpClubhouseName()
    {
        ClubhouseName = configuration["ClubhouseName"] ?? string.Empty;
        return Task.CompletedTask;
    }
}
