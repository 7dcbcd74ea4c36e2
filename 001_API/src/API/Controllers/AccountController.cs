/*
 * Tenant sign-up: the register endpoint copies the request onto a new Tenant and passes it, with
 * the password, to the shared base class, which also supplies login.
 */
using API.Dtos;
using API.Entities;
using API.Services;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Mvc;

namespace API.Controllers;

[ApiController]
[Route("api/[controller]")]
public class AccountController(UserManager<Tenant> userManager, JWTTokenGenerator tokenGenerator)
    : AccountControllerBase<Tenant>(userManager, tokenGenerator)
{
    /// <summary>
    /// The email is stored as the user name as well.
    /// </summary>
    [HttpPost("Register")]
    public Task<IActionResult> Register(RegisterDto registerDto) => Register(new Tenant
    {
        UserName = registerDto.Email,
        Email = registerDto.Email,
        PhoneNumber = registerDto.PhoneNumber,
        FirstName = registerDto.FirstName,
        LastName = registerDto.LastName,
        HoaNumber = registerDto.HoaNumber,
        HouseNumber = registerDto.HouseNumber,
    }, registerDto.Password);
}
