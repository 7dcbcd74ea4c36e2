/*
 * Records reservation requests against parking slots and lets an approver settle them, all through
 * the shared database context. A proposal needs only an existing, unoccupied slot; approval is
 * what takes the slot out of use.
 */
using API.Data;
using API.Models;

namespace API.Services;
public class ParkingService(ParkingSystemDbContext context)
{
    public async Task<bool> ProposeReservation(string userId, Guid slotId, Guid carId, DateTime reservationTime, DateTime endTime)
    {
        var slot = await context.ParkingSlots.FindAsync(slotId);
        // A missing or occupied slot yields false and nothing is stored; a proposal never changes
        // the slot itself.
        if (slot == null || slot.IsOccupied)
        {
            return false;
        }

        context.Reservations.Add(new Reservation
        {
            UserId = userId,
            ParkingSlotId = slotId,
            CarId = carId,
            ReservationTime = reservationTime,
            EndTime = endTime,
            Status = ReservationStatus.Proposed,
        });
        await context.SaveChangesAsync();
        return true;
    }

    public async Task<bool> ApproveReservation(Guid reservationId, bool isApproved)
    {
        var reservation = await context.Reservations.FindAsync(reservationId);
        if (reservation == null)
        {
            return false;
        }

        reservation.Status = isApproved ? ReservationStatus.Accepted : ReservationStatus.Declined;
        // Only approval clears IsAvailable, which hides the slot from the EnterParking search; a
        // decline just records the status.
        if (isApproved)
        {
            var slot = await context.ParkingSlots.FindAsync(reservation.ParkingSlotId);
            slot!.IsAvailable = false;
        }

        await context.SaveChangesAsync();
        return true;
    }
}
