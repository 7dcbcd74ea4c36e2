/*
 * Identity user of the clubhouse program, extended with the tenant's first and last name,
 * HoaNumber and HouseNumber.
 */
using Microsoft.AspNetCore.Identity;

namespace API.Entities;
public class Tenant : IdentityUser
{
    public string FirstName { get; set; } = string.Empty;
    public string LastName { get; set; } = string.Empty;
    public string HoaNumber { get; set; } = string.Empty;
    public string HouseNumber { get; set; } = string.Empty;
}
