/*
 * Lets a signed-in user register a car. The car is stored under the caller's NameIdentifier claim,
 * which the class-level Authorize ensures is present, and its new id is returned.
 */
using API.Data;
using API.Dtos;
using API.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using System.Security.Claims;

namespace API.Controllers;

[ApiController]
[Route("api/[controller]")]
[Authorize]
public class CarController(ParkingSystemDbContext context) : ControllerBase
{
    [HttpPost("AddCar")]
    public async Task<IActionResult> AddCar(CarDto carDto)
    {
        var car = new Car
        {
            LicensePlate = carDto.LicensePlate,
            Make = carDto.Make,
            Model = carDto.Model,
            UserId = User.FindFirstValue(ClaimTypes.NameIdentifier)!,
        };
        context.Cars.Add(car);
        await context.SaveChangesAsync();
        // Entity Framework fills in the Guid key when the car is added, so the response carries
        // the stored id.
        return Ok(new { id = car.Id });
    }
}
