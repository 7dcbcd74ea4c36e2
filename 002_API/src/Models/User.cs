/*
 * Identity user of the parking program; it adds only a full name.
 */
using Microsoft.AspNetCore.Identity;

namespace API.Models;
public class User : IdentityUser
{
    public string FullName { get; set; } = string.Empty;
}
