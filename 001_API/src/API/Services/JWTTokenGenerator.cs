/*
 * Builds a signed JWT for an Identity user. It carries the user's id, email and one role claim per
 * role, is signed with HMAC-SHA256 using the JWTSettings SigningKey, and stays valid for one day.
 */
using Microsoft.AspNetCore.Identity;
using Microsoft.IdentityModel.Tokens;
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using System.Text;

namespace API.Services;
// Compiled into both programs: 002_API links this file.
public class JWTTokenGenerator(IConfiguration configuration)
{
    public string GenerateToken(IdentityUser user, IEnumerable<string> roles)
    {
        var settings = configuration.GetSection("JWTSettings");
        var claims = new List<Claim>
        {
            new(ClaimTypes.NameIdentifier, user.Id),
            new(ClaimTypes.Email, user.Email!),
        };
        claims.AddRange(roles.Select(role => new Claim(ClaimTypes.Role, role)));
        // These key bytes must match the ones the bearer validation builds from the same setting,
        // or every token fails validation.
        var key = new SymmetricSecurityKey(Encoding.UTF8.GetBytes(settings["SigningKey"]!));
        var token = new JwtSecurityToken(settings["Issuer"], settings["Audience"], claims,
            expires: DateTime.UtcNow.AddDays(1), signingCredentials: new SigningCredentials(key, SecurityAlgorithms.HmacSha256));
        return new JwtSecurityTokenHandler().WriteToken(token);
    }
}
