/*
 * ASP.NET Core controller for parking sessions: entry, payment, exit, and counts and statistics
 * for admins. Entry, payment and exit hand the state change to the injected session service. After
 * a successful entry or exit, the controller counts rows again through the database context and
 * pushes the new numbers to every SignalR client of the session hub, so dashboards update live.
 * The read endpoints query the context directly, and most of them require the Admin role.
 * Throughout, an available slot means IsAvailable and not IsOccupied, and an active session means
 * ExitTime is null.
 */
using API.Data;
using API.Dtos;
using API.Hubs;
using API.Models;
using API.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.SignalR;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using System.Threading.Tasks;

namespace API.Controllers
{
    [Route("api/[controller]")]
    [ApiController]
    public class ParkingSessionController : ControllerBase
    {
        private readonly ParkingSessionService _parkingSessionService;
        private readonly ParkingSystemDbContext _context;

        public ParkingSessionController(ParkingSessionService parkingSessionService, ParkingSystemDbContext context)
        {
            _context = context;
            _parkingSessionService = parkingSessionService;
        }

        [HttpPost("EnterParking")]
        public async Task<IActionResult> EnterParking([FromBody] EnterParkingSessionDto enterParkingSessionDto)
        {
            if (enterParkingSessionDto == null)
            {
                return BadRequest("ParkingSessionDto cannot be null.");
            }

            // A false result returns before anything is broadcast, so clients are notified only
            // after a successful entry.
            var result = await _parkingSessionService.EnterParking(enterParkingSessionDto.LicensePlate);
            if (!result)
            {
                return BadRequest("Unable to enter parking, no available slots.");
            }

            // The hub context is resolved from the request's service provider. GetRequiredService
            // throws if it is not registered.
            var hubContext = HttpContext.RequestServices.GetRequiredService<IHubContext<ParkingSessionHub>>();
            // Both counts are taken after the service call, so they already include the session
            // just opened.
            var activeSessions = await _context.ParkingSessions.CountAsync(ps => ps.ExitTime == null);
            var availableSlots = await _context.ParkingSlots.CountAsync(s => s.IsAvailable && !s.IsOccupied);

            await hubContext.Clients.All.SendAsync("UpdateAvailableSlots", availableSlots);
            await hubContext.Clients.All.SendAsync("UpdateActiveSessions", activeSessions);

            return Ok("Car entered parking successfully.");
        }


        [HttpPost("PayForParking")]

        public async Task<IActionResult> PayForParking(PayForParkingDto payForParkingDto)
        {
            if (payForParkingDto == null)
            {
                return BadRequest("PayForParkingDto cannot be null.");
            }

            // Looks for an open session with this plate. If several are open, only the first one
            // found is checked.
            var parkingSession = await _context.ParkingSessions
                .FirstOrDefaultAsync(ps => ps.LicensePlate == payForParkingDto.LicensePlate && ps.ExitTime == null);


            if (parkingSession == null)
            {
                return BadRequest("No active parking session found for this license plate.");
            }

            // Rejecting an already paid session here gives its own error message before the
            // service is called.
            if (parkingSession.IsPaid)
            {
                return BadRequest("Payment for this parking session has already been completed.");
            }



            // The service returns a success flag and a fee. A fee of 5, for example, produces the
            // message "Payment successful with fee 5€". Unlike entry and exit, payment broadcasts
            // nothing.
            var result = await _parkingSessionService.PayForParking(payForParkingDto.LicensePlate);

            if (!result.success)
            {
                return BadRequest("Unable to process payment, no active parking session found for this license plate.");
            }

            return Ok(new { message = "Payment successful with fee " + result.fee + "€" });
        }


        [HttpPost("ExitParking")]
        public async Task<IActionResult> ExitParking([FromBody] ExitParkingSessionDto exitParkingSessionDto)
        {
            if (exitParkingSessionDto == null)
            {
                return BadRequest("ExitParkingSessionDto cannot be null.");
            }

            var result = await _parkingSessionService.ExitParking(exitParkingSessionDto.LicensePlate);


            // Success is detected only by the phrase "can leave" in the service's message. Any
            // other text becomes a 400 with that text as the body, so rewording the service
            // message changes the status code.
            if (result.Contains("can leave"))
            {




                var hubContext = HttpContext.RequestServices.GetRequiredService<IHubContext<ParkingSessionHub>>();
                var activeSessions = await _context.ParkingSessions.CountAsync(ps => ps.ExitTime == null);
                // The count is filtered on the entry date. A session entered yesterday and exited
                // today is not counted. The same filter is used by GetParkinsSessionForCurrentDay.
                var todayParkingSessions = await _context.ParkingSessions.Where(ps => ps.EntryTime.Date == DateTime.Today && ps.ExitTime != null && ps.IsPaid).CountAsync();
                var availableSlots = await _context.ParkingSlots.CountAsync(s => s.IsAvailable && !s.IsOccupied);
                await hubContext.Clients.All.SendAsync("UpdateActiveSessions", activeSessions);
                await hubContext.Clients.All.SendAsync("UpdateParkingSessionsToday", todayParkingSessions);
                await hubContext.Clients.All.SendAsync("UpdateAvailableSlots", availableSlots);


                return Ok(result);
            }
            else
            {
                return BadRequest(result);
            }
        }
        [HttpGet]
        [Route("GetParkinsSessionForCurrentDay")]
        [Authorize(Roles = "Admin")]
        public async Task<IActionResult> GetParkinsSessionForCurrentDay()
        {
            // DateTime.Today is the server's local date with midnight time. It is captured once
            // and compared with EntryTime.Date.
            var today = DateTime.Today;
            var parkingSessions = await _context.ParkingSessions
                                                .Where(ps => ps.EntryTime.Date == today && ps.ExitTime != null && ps.IsPaid)
                                                .CountAsync();

            return Ok(parkingSessions);
        }


        [HttpGet("GetDashboardStats")]
        [Authorize(Roles = "Admin")]

        public async Task<IActionResult> GetDashboardStats()
        {
            var totalSlots = await _context.ParkingSlots.CountAsync();
            // A slot counts as reserved when IsAvailable is false, whether or not it is occupied.
            var reservedSlots = await _context.ParkingSlots.CountAsync(s => !s.IsAvailable);

            // Groups every session, open or closed, by slot id and looks up each slot's name with
            // a subquery. Groups with no matching slot get the fallback literal. Slots that have
            // never been used do not appear, and the list is sorted most used first.
            var stats = await _context.ParkingSessions
                .GroupBy(ps => ps.ParkingSlotId)
                .Select(g => new SlotUsageDto
                {
                    SlotName = _context.ParkingSlots
                                       .Where(s => s.Id == g.Key)
                                       .Select(s => s.SlotName)
                                       .FirstOrDefault()
                                   ?? "Непознат",
                    TimesUsed = g.Count()
                })
                .OrderByDescending(s => s.TimesUsed)
                .ToListAsync();

            var dashboardStats = new DashboardStatsDto
            {
                TotalSlots = totalSlots,
                ReservedSlots = reservedSlots,
                SlotUsageStats = stats
            };

            return Ok(dashboardStats);
        }


        [HttpGet("GetParkingSlotsLeft")]
        public async Task<IActionResult> GetParkingSlotsLeft()
        {


            // Uses the same availability filter as the counts broadcast after entry and exit.
            int availableSlots = await _context.ParkingSlots.CountAsync(s => s.IsAvailable && !s.IsOccupied);

            return Ok(new { availableSlots });
        }
        [HttpGet]
        [Route("GetActiveSessionsCount")]
        [Authorize(Roles = "Admin")]
        public async Task<IActionResult> GetActiveSessionsCount()
        {
            // Counts sessions that are still open, whether paid or not.
            var activeSessions = await _context.ParkingSessions.CountAsync(ps => ps.ExitTime == null);
            return Ok(new { activeSessions });
        }
        [Authorize(Roles = "Admin")]
        [HttpGet("GetAllParkingSessions")]
        public async Task<IActionResult> GetAllParkingSessions()
        {
            // The projection fills SlotName from the ParkingSlot navigation and returns only the
            // listed fields.
            var parkingSessions = await _context.ParkingSessions
    .Include(ps => ps.ParkingSlot) // join към ParkingSlot
    .Select(ps => new
    {
        ps.Id,
        ps.LicensePlate,
        ps.EntryTime,
        ps.ExitTime,
        ps.IsPaid,
        SlotName = ps.ParkingSlot.SlotName // взима името от ParkingSlot
    })
    .ToListAsync();

            return Ok(parkingSessions);
        }
    }
}
