/*
 * Sign-up and login shared by both account controllers, generic over their Identity user type.
 * Register stores the user and then grants the User role. Login checks the email and password and
 * returns a token that carries the user's roles.
 */
using API.Dtos;
using API.Services;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Mvc;

namespace API.Controllers;
// Compiled into both programs: 002_API links this file.
public abstract class AccountControllerBase<TUser>(UserManager<TUser> userManager, JWTTokenGenerator tokenGenerator)
    : ControllerBase where TUser : IdentityUser
{
    protected async Task<IActionResult> Register(TUser user, string password)
    {
        var result = await userManager.CreateAsync(user, password);
        if (!result.Succeeded)
        {
            return BadRequest(result.Errors);
        }

        // Runs only after creation succeeded, because the role needs a stored user.
        await userManager.AddToRoleAsync(user, "User");
        return Ok();
    }

    [HttpPost("Login")]
    public async Task<IActionResult> Login(LoginDto loginDto)
    {
        var user = await userManager.FindByEmailAsync(loginDto.Email);
        // An unknown email and a wrong password give the same 401.
        if (user is null || !await userManager.CheckPasswordAsync(user, loginDto.Password))
        {
            return Unauthorized();
        }

        return Ok(new { token = tokenGenerator.GenerateToken(user, await userManager.GetRolesAsync(user)) });
    }
}
