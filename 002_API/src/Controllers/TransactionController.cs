using Microsoft.AspNetCore.Mvc;
using API.Data;
using Microsoft.EntityFrameworkCore;
using Microsoft.AspNetCore.Authorization;
using API.Models;

namespace API.Controllers;

/// <summary>
/// Only callers in the Admin role reach either action; other users are rejected before the action
/// runs.
/// </summary>
[ApiController]
[Route("api/[controller]")]
[Authorize(Roles = "Admin")]
public class TransactionController : ControllerBase
{
    private readonly ParkingSystemDbContext _context;

    public TransactionController(ParkingSystemDbContext context)
    {
        _context = context;
    }

    [HttpGet("GetAllTransactions")]
    public async Task<IActionResult> GetAllTransactions()
    {
        // Unordered, so the result order is whatever the database returns. The Include is
        // redundant here because the projection already reads LicensePlate.
        var transactions = await _context.Transactions
            .Include(t => t.ParkingSession)
            .Select(t => new
            {
                Id = t.Id,
                Amount = t.Amount,
                TransactionDate = t.TransactionDate,
                LicensePlate = t.ParkingSession.LicensePlate
            })
            .ToListAsync();

        return Ok(transactions);
    }

    [HttpGet("GetLastTransactions")]
    public async Task<IActionResult> GetLastTransactions()
    {
        // Ordering before Take makes the three the newest by TransactionDate; fewer than three
        // rows returns that many, none gives an empty list.
        var transactions = await _context.Transactions
            .Include(t => t.ParkingSession)
            .OrderByDescending(t => t.TransactionDate) 
            .Select(t => new
            {
                Id = t.Id,
                Amount = t.Amount,
                TransactionDate = t.TransactionDate,
                LicensePlate = t.ParkingSession.LicensePlate
            })
            .Take(3) 
            .ToListAsync();
        
        return Ok(transactions);
    }

}
