namespace API.Models;
public static class Roles
{
    public const string User = "User";
}
