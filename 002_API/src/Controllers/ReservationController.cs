/*
 * Exposes reservation endpoints under api/Reservation. Queries, cancellation and deletion use the
 * database context directly, while proposal and approval decisions go to ParkingService. The
 * caller's identity comes from the NameIdentifier claim, which scopes proposals, personal listings
 * and cancellations to that user, and role attributes gate the admin routes. Slot availability is
 * the state the actions share: a proposal needs an available slot, and cancel or delete recompute
 * it from the remaining accepted reservations before one SaveChangesAsync persists both the
 * reservation change and the slot flag.
 */
using API.Data;
using API.Dtos;
using API.Models;
using API.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using System.Security.Claims;

namespace API.Controllers;

/// <summary>
/// [ApiController] binds complex parameters, such as the CancelReservation DTO, from the request
/// body and returns 400 automatically when the model fails validation.
/// </summary>
[ApiController]
[Route("api/[controller]")]
public class ReservationController : ControllerBase
{
    /// <summary>
    /// Owns the proposal and approval logic; its bool results are turned into 400 responses here.
    /// </summary>
    private readonly ParkingService _parkingService;
    private readonly ParkingSystemDbContext _context;

    public ReservationController(ParkingService parkingService, ParkingSystemDbContext context)
    {
        _parkingService = parkingService;
        _context = context;
    }

    [HttpGet("GetAllReservations")]
    [Authorize(Roles = "Admin")]
    public async Task<IActionResult> GetAllReservations()
    {
        // Ordering descending on the boolean puts Proposed reservations first, since true sorts
        // above false; the other statuses keep no defined order. The projection flattens slot, car
        // and user fields into anonymous objects, so the response carries only these fields.
        var reservations = await _context.Reservations
            .Include(r => r.ParkingSlot)
            .Include(r => r.Car)
            .OrderByDescending(s => s.Status == ReservationStatus.Proposed)
            .Select(r => new
            {
                r.Id,
                r.ReservationTime,
                r.EndTime,
                r.Status,
                SlotName = r.ParkingSlot.SlotName,
                CarLicensePlate = r.Car.LicensePlate,
                Model = r.Car.Model,
                Make = r.Car.Make,
                UserName = r.User.FullName,
                r.User.PhoneNumber,
                r.User.Email
            })
            .ToListAsync();

        return Ok(reservations);
    }
        
    [HttpPost("ProposeReservation")]
    public async Task<IActionResult> ProposeReservation([FromBody] ReservationDto reservationDto)
    {
        // Returns 401 before any database access when the token has no NameIdentifier claim.
        var userId = User.FindFirst(ClaimTypes.NameIdentifier)?.Value;
        if (userId == null)
        {
            return Unauthorized("User ID not found in token.");
        }

        // A false result covers both an unknown slot id and a slot marked unavailable, and both
        // give the same 400.
        var isSlotAvailable = await _context.ParkingSlots
            .AnyAsync(s => s.Id == reservationDto.SlotId && s.IsAvailable);
        
        if (!isSlotAvailable)
        {
            return BadRequest("The selected parking slot is not available.");
        }
        
        // Only a pending Proposed request by this same user for this slot blocks a new one;
        // accepted or cancelled requests, and other users' proposals, do not.
        var isSlotReservedByCurrentUser = await _context.Reservations
            .AnyAsync(r => r.UserId == userId && r.ParkingSlotId == reservationDto.SlotId && r.Status == ReservationStatus.Proposed);
        
        if (isSlotReservedByCurrentUser)
        {
            return BadRequest("You have already proposed a reservation for this parking slot.");
        }
        
        // A false result from the service is reported as the slot being occupied.
        var result = await _parkingService.ProposeReservation(
            userId, 
            reservationDto.SlotId, 
            reservationDto.CarId, 
            reservationDto.ReservationTime,
            reservationDto.EndTime
        );

        if (!result)
        {
            return BadRequest("Unable to propose the reservation as the parking spot is occupied.");
        }

        return Ok();
    }

    [HttpPost("ApproveReservation")]
    [Authorize(Roles = "Admin")]
    public async Task<IActionResult> ApproveReservation([FromBody] ApproveReservationDto approveReservationDto)
    {
        // One endpoint handles both acceptance and rejection, chosen by IsApproved; any false from
        // the service becomes a generic 400.
        var result = await _parkingService.ApproveReservation(approveReservationDto.ReservationId, approveReservationDto.IsApproved);

        if (!result)
        {
            return BadRequest("Unable to approve the reservation.");
        }

        return Ok();
    }

    [HttpGet("GetAvailableSlots")]
    public async Task<IActionResult> GetAvailableSlots()
    {
        // Returns the full ParkingSlot entities rather than a projection.
        var availableSlots = await _context.ParkingSlots
            .Where(p => p.IsAvailable)
            .ToListAsync();

        return Ok(availableSlots);
    }
    
    [HttpGet("GetUserReservations")]
    public async Task<IActionResult> GetUserReservations()
    {
        var userId = User.FindFirst(ClaimTypes.NameIdentifier)?.Value;
        if (userId == null)
        {
            return Unauthorized("User ID not found in token.");
        }
        
        // Lists the caller's own reservations in every status.
        var userReservations = await _context.Reservations
            .Include(r => r.ParkingSlot)
            .Include(r => r.Car)
            .Where(r => r.UserId == userId)
            .Select(r => new
            {
                r.Id,
                r.ReservationTime,
                r.EndTime,
                r.Status,
                SlotName = r.ParkingSlot.SlotName,
                CarLicensePlate = r.Car.LicensePlate
            })
            .ToListAsync();
        
        return Ok(userReservations);
    }
    
    [HttpPost("CancelReservation")]
    [Authorize(Roles = "User, Admin")]
    public async Task<IActionResult> CancelReservation(CancelReservationDto cancelReservationDto)
    {
        var userId = User.FindFirst(ClaimTypes.NameIdentifier)?.Value; // User ID from JWT
        if (userId == null)
        {
            return Unauthorized("User ID not found in token.");
        }
        
        var reservation = await _context.Reservations
            .FindAsync(cancelReservationDto.ReservationId);
        
        // A missing reservation and one owned by someone else give the same 404, so the response
        // does not reveal whether the id exists. The ownership check applies to every role, so
        // admins can cancel only their own reservations here.
        if (reservation == null || reservation.UserId != userId) 
        {
            return NotFound("Reservation not found or you do not have permission to cancel it.");
        }
        
        reservation.Status = ReservationStatus.Cancelled;
        
        var slot = await _context.ParkingSlots.FindAsync(reservation.ParkingSlotId);
        if (slot == null)
        {
            return NotFound("Parking slot not found.");
        }
        // The slot becomes available only when no other Accepted reservation holds it. Excluding
        // this reservation's id matters because the query reads the database, where the unsaved
        // status may still be Accepted. Example: cancelling the only accepted booking on slot A
        // finds no match, so A becomes available.
        slot.IsAvailable = !await _context.Reservations.AnyAsync(r => r.ParkingSlotId == slot.Id && r.Id != reservation.Id && r.Status == ReservationStatus.Accepted);
        
        // A single save persists both the Cancelled status and the slot flag.
        await _context.SaveChangesAsync();
        
        return Ok(new { message = "Reservation cancelled successfully." });
    }

    [HttpDelete("DeleteReservation/{id}")]
    [Authorize(Roles = "Admin")]
    public async Task<IActionResult> DeleteReservation(Guid id)
    {
        // Unlike cancel, there is no ownership check; only the Admin role gates this action.
        var reservation = await _context.Reservations.FindAsync(id);
        if (reservation == null)
        {
            return NotFound("Reservation not found.");
        }
        
        var slot = await _context.ParkingSlots.FindAsync(reservation.ParkingSlotId);
        if (slot == null)
        {
            return NotFound("Parking slot not found.");
        }
        // Availability is recomputed before the removal, excluding this row because it stays in
        // the database until the save.
        slot.IsAvailable = !await _context.Reservations.AnyAsync(r => r.ParkingSlotId == slot.Id && r.Id != reservation.Id && r.Status == ReservationStatus.Accepted);

        // The removal and the slot update commit together; success returns 204 with no body.
        _context.Reservations.Remove(reservation);
        await _context.SaveChangesAsync();
        return NoContent();
    }
    
    [HttpGet("GetLastProposedReservations")]
    [Authorize(Roles = "Admin")]
    public async Task<IActionResult> GetLastProposedReservations()
    {
        // Takes the three most recent pending proposals by ReservationTime, newest first, or fewer
        // when fewer exist.
        var reservations = await _context.Reservations
            .Include(r => r.ParkingSlot)
            .Include(r => r.Car)
            .Where(r => r.Status == ReservationStatus.Proposed)
            .OrderByDescending(r => r.ReservationTime)
            .Take(3)
            .Select(r => new
            {
                r.Id,
                r.ReservationTime,
                r.EndTime,
                SlotName = r.ParkingSlot.SlotName,
                CarLicensePlate = r.Car.LicensePlate
            })
            .ToListAsync();
        
        return Ok(reservations);
    }
}
