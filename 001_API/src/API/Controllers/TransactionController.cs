/*
 * Gives admins read access to the transaction ledger, either in full or limited to the last month.
 */
using API.Data;
using API.Models;
using API.Dtos;
using AutoMapper;
using AutoMapper.QueryableExtensions;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;

namespace API.Controllers
{
    [ApiController]
    [Route("api/[controller]")]
    [Authorize(Roles = "Admin")]
    public partial class TransactionController : ControllerBase
    {
        [HttpGet("GetAllTransactions")]
        public async Task<IActionResult> GetAllTransactions()
        {
            return Ok(await dbContext.Transactions.ToListAsync());
        }

        [HttpGet("GetLastTransactions")]
        public async Task<IActionResult> GetLastTransactions()
        {
            // Ledger entries are stamped with DateTime.UtcNow, so the cutoff uses UtcNow too. The
            // strict > leaves out an entry made exactly one month ago.
            var monthAgo = DateTime.UtcNow.AddMonths(-1);
            
            var transactions = await dbContext.Transactions.Where(x=>x.CreatedAt > monthAgo).ToListAsync();
            return Ok(transactions);
        }
    }
}
