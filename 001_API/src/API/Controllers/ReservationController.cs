/*
 * Exposes the reservation workflow over HTTP: tenants propose and cancel bookings, and admins
 * approve, decline, delete and list them. Each state change adds a Transaction next to the
 * reservation and saves both in one SaveChangesAsync call, so the status and its ledger entry are
 * stored together. Email and SignalR broadcasts happen only after that save. Proposing debits the
 * reservation cost, and declining or cancelling credits it back.
 */
using API.Data;
using API.Hubs;
using API.Models;
using API.Dtos;
using API.Services;
using AutoMapper;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.SignalR;
using Microsoft.EntityFrameworkCore;

namespace API.Controllers
{
    
    [ApiController]
    [Route("api/[controller]")]
    public partial class ReservationController : ControllerBase
    {
        // get all reservations
        [HttpGet("GetAllReservations")]
        [Authorize(Roles = "Admin")]
        public async Task<IActionResult> GetAllReservations()
        {
            // Tenant is loaded so the mapper has it when it builds each ReservationDto.
            return Ok(await dbContext.Reservations.Include(x=>x.Tenant).Select(x=>mapper.Map<ReservationDto>(x)).ToListAsync());
        }

        [HttpPost("ProposeReservation")]
        public async Task<IActionResult> ProposeReservation([FromBody] ReservationDto reservationDto)
        {
            // Whatever the DTO maps into TenantId and Status is replaced next, so the owner is
            // always the caller and every new reservation starts as Proposed.
            var reservation = mapper.Map<Reservation>(reservationDto);
            reservation.TenantId = tenantService.GetCurrentUser().Id;
            reservation.Status = ReservationStatus.Proposed;
            dbContext.Reservations.Add(reservation);
            // The debit is the negated cost. For example, a reservation costing 40 adds a
            // Transaction of -40, and a later decline or cancellation offsets it with +40.
            dbContext.Transactions.Add(new Transaction
            {
                Action = TransactionActions.Proposed,
                Cost = -reservation.Cost,
                ReservationId = reservation.Id,
                CreatedAt = DateTime.UtcNow,
                TenantId = reservation.TenantId,
            });
            
            // The reservation and its debit are saved in one call, so neither is stored without
            // the other.
            await dbContext.SaveChangesAsync();

            // Both messages go to the proposing tenant, one for each template.
            await emailService.SendEmailAsync(new EmailMessage
            {
                Template = EmailTemplate.NewReservation,
                To = new EmailRecipient(tenantService.GetCurrentUser().Email!),
                Payload = reservation,
            });
            await emailService.SendEmailAsync(new EmailMessage
            {
                Template = EmailTemplate.ProposedReservation,
                To = new EmailRecipient(tenantService.GetCurrentUser().Email!),
                Payload = reservation,
            });

            // Every connected client is notified, not only the caller, and the message is fixed
            // text, so clients must refetch to learn what changed.
            await reservationHub.Clients.All.ReceiveNotification("Changes in Reservations!");
            await balanceHub.Clients.All.ReceiveNotification("Changes in Balances!");

            return Ok();
        }

        [HttpPost("ApproveReservation")]
        [Authorize(Roles = "Admin")]
        public async Task<IActionResult> ApproveReservation([FromBody] ApproveReservationDto approveReservationDto)
        {
            // Tenant is loaded because the email below is addressed to reservation.Tenant.
            var reservation = await dbContext.Reservations.Include(x=>x.Tenant).SingleOrDefaultAsync(x=>x.Id == approveReservationDto.ReservationId);
            // The pattern "is Declined or Cancelled" binds tighter than &&. So only a decline of
            // an already declined or cancelled reservation is refused, an approval passes this
            // check whatever the current status, and an unknown id gives 400.
            if (reservation is null ||
                !approveReservationDto.IsApproved && reservation.Status is ReservationStatus.Declined or ReservationStatus.Cancelled)
            {
                return BadRequest();
            }

            reservation.Status = approveReservationDto.IsApproved
                ? ReservationStatus.Accepted
                : ReservationStatus.Declined;

            // Only a decline credits the cost back; an approval leaves the debit from the proposal
            // in place.
            if (approveReservationDto.IsApproved == false)
            {
                dbContext.Transactions.Add(new Transaction
                {
                    Action = TransactionActions.Declined,
                    Cost = reservation.Cost,
                    ReservationId = reservation.Id,
                    CreatedAt = DateTime.UtcNow,
                    TenantId = reservation.TenantId,
                });
            }
            
            await dbContext.SaveChangesAsync();

            // The template follows the status just set: Accepted sends the approval mail, and
            // anything else sends the denial.
            var template = reservation.Status == ReservationStatus.Accepted
                ? EmailTemplate.ApproveReservation
                : EmailTemplate.DenyReservation;
            
            await emailService.SendEmailAsync(new EmailMessage
            {
                Template = template,
                To = new EmailRecipient(reservation.Tenant!.Email!),
                Payload = reservation,
            });

            await reservationHub.Clients.All.ReceiveNotification("Changes in Reservations!");
            await balanceHub.Clients.All.ReceiveNotification("Changes in Balances!");

            return Ok();
        }

        [HttpGet("GetAvailableSlots")]
        public async Task<IActionResult> GetAvailableSlots()
        {
            // Only accepted reservations occupy a slot, so proposed ones do not block a time here.
            var reservations = await dbContext.Reservations.Where(x=>x.Status == ReservationStatus.Accepted).ToListAsync();

            var result = new List<ReservationSlotsDto>();

            foreach (var reservation in reservations)
            {
                // Times are formatted as day-month-year with a 24-hour clock, such as 14:05, and
                // carry no time zone marker.
                result.Add(new ReservationSlotsDto
                {
                    StartDate = reservation.Start.ToString("dd-MM-yyyy HH:mm"),
                    EndDate = reservation.End.ToString("dd-MM-yyyy HH:mm"),
                });
            }
            
            return Ok(result);
        }
        
        [HttpGet("GetUserReservations")]
        public async Task<IActionResult> GetUserReservations()
        {
            return Ok(await tenantService.GetCurrentUserReservations());
        }

        /// <summary>
        /// The attribute admits users and admins; the body then limits non-admins to their own
        /// reservations.
        /// </summary>
        [HttpPost("CancelReservation")]
        [Authorize(Roles = "User, Admin")]
        public async Task<IActionResult> CancelReservation(CancelReservationDto cancelReservationDto)
        {
            var reservation = await dbContext.Reservations
                .Include(x=>x.Tenant)
                .SingleOrDefaultAsync(x=>x.Id == cancelReservationDto.ReservationId);
            
            // Declined or cancelled reservations are refused before ownership is checked, so even
            // a non-owner gets 400 for them.
            if (reservation is null || reservation.Status is ReservationStatus.Declined or ReservationStatus.Cancelled)
            {
                return BadRequest();
            }
            
            // Admins may cancel any reservation, and other callers only their own. Forbid goes
            // through the JWT default scheme and returns 403.
            if (reservation is not null &&
                !User.IsInRole("Admin") &&
                reservation.TenantId != tenantService.GetCurrentUser().Id)
            {
                return Forbid();
            }
            
            reservation.Status = ReservationStatus.Cancelled;

            // Cancelling credits the cost even after acceptance, so for a proposed or accepted
            // reservation the debit from the proposal is offset.
            dbContext.Transactions.Add(new Transaction
            {
                Action = TransactionActions.Cancelled,
                Cost = reservation.Cost,
                ReservationId = reservation.Id,
                CreatedAt = DateTime.UtcNow,
                TenantId = reservation.TenantId
            });
            
            await dbContext.SaveChangesAsync();
            
            await emailService.SendEmailAsync(new EmailMessage
            {
                Template = EmailTemplate.CancelReservation,
                To = new EmailRecipient(reservation.Tenant!.Email!),
                Payload = reservation,
            });

            await reservationHub.Clients.All.ReceiveNotification("Changes in Reservations!");
            await balanceHub.Clients.All.ReceiveNotification("Changes in Balances!");
            
            return Ok();
        }

        [HttpDelete("DeleteReservation/{id}")]
        [Authorize(Roles = "Admin")]
        public async Task<IActionResult> DeleteReservation(Guid id)
        {
            var reservation = await dbContext.Reservations.SingleOrDefaultAsync(x=>x.Id==id);
            // Only cancelled reservations can be deleted; an unknown id returns the same 400
            // message.
            if (reservation is null || reservation.Status != ReservationStatus.Cancelled)
            {
                return BadRequest(new { message = "Can't delete non-cancelled reservations!" });
            }

            dbContext.Reservations.Remove(reservation);
            await dbContext.SaveChangesAsync();
            return Ok(new { message = "Reservation deleted successfully" });
        }
        
        [HttpGet("GetLastProposedReservations")]
        [Authorize(Roles = "Admin")]
        public async Task<IActionResult> GetLastProposedReservations()
        {
            // The window uses UTC calendar dates from today through two days ahead, inclusive, so
            // it covers three days whatever the time of day. Reservations of every status qualify.
            var today = DateTime.UtcNow.Date;
            var limitDate = today.AddDays(2);

            // The projection returns anonymous objects holding tenant contact fields and
            // reservation fields, not ReservationDto.
            var reservations = await dbContext.Reservations
                .Where(t => t.Start.Date >= today && t.Start.Date <= limitDate)
                .Select(rv=>new
                {
                    rv.Id,
                    Tenant = new
                    {
                        rv.Tenant.Id,
                        rv.Tenant.FirstName,
                        rv.Tenant.LastName,
                        rv.Tenant.Email,
                        rv.Tenant.HoaNumber,
                        rv.Tenant.HouseNumber,
                        rv.Tenant.PhoneNumber,
                    },
                    Reservation = new
                    {
                        rv.Start,
                        rv.End,
                        rv.Cost,
                        rv.Capacity,
                        rv.Status
                    }
                })
                .ToListAsync();
            
            return Ok(reservations);
        }
    }
}
