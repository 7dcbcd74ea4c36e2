/*
 * Provides create, read, update and delete endpoints for parking slots, open only to callers in
 * the Admin role, each working directly on the injected EF Core context. Create and update copy
 * Level, SlotName and IsAvailable from the same DTO. The id is generated on the server for create
 * and taken from the route for update and delete. Each write is saved with one SaveChangesAsync
 * call per request.
 */
using API.Data;
using API.Dtos;
using API.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;

namespace API.Controllers;

[ApiController]
[Route("api/[controller]")]
[Authorize(Roles = "Admin")]
public class ParkingSlotController(ParkingSystemDbContext context) : ControllerBase
{
    private readonly ParkingSystemDbContext _context = context;

    [HttpGet("GetAll")]
    public async Task<IActionResult> GetAllParkingSlots()
    {
        var parkingSlots = await _context.ParkingSlots.ToListAsync();

        return Ok(parkingSlots);
    }

    [HttpGet("GetById/{id}")]
    public async Task<IActionResult> GetParkingSlotById(Guid id)
    {
        // FindAsync looks up by primary key and can return an entity the context already tracks
        // without querying. It yields null when no row matches, which becomes a 404.
        var parkingSlot = await _context.ParkingSlots.FindAsync(id);

        if (parkingSlot == null)
        {
            return NotFound($"Parking slot with ID {id} not found.");
        }

        return Ok(parkingSlot);
    }

    [HttpPost("Create")]
    public async Task<IActionResult> CreateParkingSlot(ParkingSlotDto parkingSlotDto)
    {
        if (parkingSlotDto == null)
        {
            return BadRequest("ParkingSlotDto cannot be null.");
        }

        var parkingSlot = new ParkingSlot
        {
            Id = Guid.NewGuid(),
            Level = parkingSlotDto.Level,
            SlotName = parkingSlotDto.SlotName,
            IsAvailable = parkingSlotDto.IsAvailable
        };

        _context.ParkingSlots.Add(parkingSlot);
        await _context.SaveChangesAsync();

        // Returns 201 with a Location header built from GetParkingSlotById's route and the new id,
        // and the saved entity as the body.
        return CreatedAtAction(nameof(GetParkingSlotById), new { id = parkingSlot.Id }, parkingSlot);
    }

    [HttpPut("Update/{id}")]
    public async Task<IActionResult> UpdateParkingSlot(Guid id, ParkingSlotDto parkingSlotDto)
    {
        if (parkingSlotDto == null)
        {
            return BadRequest("ParkingSlotDto cannot be null.");
        }

        var parkingSlot = await _context.ParkingSlots.FindAsync(id);

        if (parkingSlot == null)
        {
            return NotFound($"Parking slot with ID {id} not found.");
        }

        // The entity was loaded as tracked, so assigning its properties is enough for
        // SaveChangesAsync to issue an UPDATE.
        parkingSlot.Level = parkingSlotDto.Level;
        parkingSlot.SlotName = parkingSlotDto.SlotName;
        parkingSlot.IsAvailable = parkingSlotDto.IsAvailable;

        await _context.SaveChangesAsync();

        return Ok(new BasicResponseDto
        {
            Message = $"Parking slot with id: {id} updated successfully.",
            Success = true,
        });
    }

    [HttpDelete("Delete/{id}")]
    public async Task<IActionResult> DeleteParkingSlot(Guid id)
    {
        var parkingSlot = await _context.ParkingSlots.FindAsync(id);

        if (parkingSlot == null)
        {
            return NotFound($"Parking slot with ID {id} not found.");
        }

        _context.ParkingSlots.Remove(parkingSlot);
        await _context.SaveChangesAsync();

        // Responds 204 with no body once the row is removed.
        return NoContent();
    }
}
