/*
 * Parking sign-up: the register endpoint copies the request onto a new User, storing the email as
 * the user name too, and the shared base creates it and grants the User role. Login comes from the
 * base.
 */
using API.Dtos;
using API.Models;
using API.Services;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Mvc;

namespace API.Controllers;

[ApiController]
[Route("api/[controller]")]
public class AccountController(UserManager<User> userManager, JWTTokenGenerator tokenGenerator)
    : AccountControllerBase<User>(userManager, tokenGenerator)
{
    [HttpPost("Register")]
    public Task<IActionResult> Register(RegisterDto registerDto) => Register(new User
    {
        UserName = registerDto.Email,
        Email = registerDto.Email,
        PhoneNumber = registerDto.PhoneNumber,
        FullName = registerDto.FullName,
    }, registerDto.Password);
}
