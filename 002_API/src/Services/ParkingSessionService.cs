/*
 * Runs the walk-in cycle keyed by licence plate: entering claims a free slot and opens a session,
 * paying charges per started hour and records a transaction, and exiting closes the session and
 * releases the slot. A session counts as active while its ExitTime is null, so for one plate the
 * three calls must come in that order.
 */
using API.Data;
using API.Models;
using Microsoft.EntityFrameworkCore;

namespace API.Services;
public class ParkingSessionService(ParkingSystemDbContext context, IConfiguration configuration)
{
    public async Task<bool> EnterParking(string licensePlate)
    {
        // The slot must be both marked available and not occupied; the first such row is taken.
        var slot = await context.ParkingSlots.FirstOrDefaultAsync(s => s.IsAvailable && !s.IsOccupied);
        if (slot == null)
        {
            return false;
        }

        slot.IsOccupied = true;
        context.ParkingSessions.Add(new ParkingSession
        {
            LicensePlate = licensePlate,
            EntryTime = DateTime.Now,
            ParkingSlotId = slot.Id,
        });
        await context.SaveChangesAsync();
        return true;
    }

    public async Task<(bool success, decimal fee)> PayForParking(string licensePlate)
    {
        var session = await ActiveSession(licensePlate);
        if (session == null || session.IsPaid)
        {
            return (false, 0);
        }

        var now = DateTime.Now;
        // Part hours round up: 0.25 h bills one hour and 1.2 h bills two, each multiplied by the
        // Parking:HourlyRate setting.
        var fee = (decimal)Math.Ceiling((now - session.EntryTime).TotalHours) * configuration.GetValue<decimal>("Parking:HourlyRate");
        // Marking the session paid and adding its transaction go out in the same SaveChangesAsync,
        // and IsPaid makes any repeat call return false.
        session.IsPaid = true;
        context.Transactions.Add(new Transaction { Amount = fee, TransactionDate = now, ParkingSession = session });
        await context.SaveChangesAsync();
        return (true, fee);
    }

    public async Task<string> ExitParking(string licensePlate)
    {
        var session = await ActiveSession(licensePlate);
        if (session == null)
        {
            return "No active parking session found for this license plate.";
        }

        if (!session.IsPaid)
        {
            return "The parking session has not been paid yet.";
        }

        // Setting ExitTime ends the session for ActiveSession, so a later call with this plate
        // finds nothing.
        session.ExitTime = DateTime.Now;
        session.ParkingSlot.IsOccupied = false;
        await context.SaveChangesAsync();
        return "The car can leave the parking.";
    }

    /// <summary>
    /// ParkingSlot is loaded eagerly because ExitParking writes through session.ParkingSlot.
    /// </summary>
    private Task<ParkingSession?> ActiveSession(string licensePlate) => context.ParkingSessions
        .Include(ps => ps.ParkingSlot)
        .FirstOrDefaultAsync(ps => ps.LicensePlate == licensePlate && ps.ExitTime == null);
}
