/*
 * Finds the signed-in tenant from the request's NameIdentifier claim and loads either that tenant
 * or their reservations. It works only inside an authenticated request.
 */
using API.Data;
using API.Entities;
using API.Models;
using Microsoft.EntityFrameworkCore;
using System.Security.Claims;

namespace API.Services;
public class TenantService(IHttpContextAccessor httpContextAccessor, ApplicationDbContext dbContext)
{
    private string CurrentUserId => httpContextAccessor.HttpContext!.User.FindFirstValue(ClaimTypes.NameIdentifier)!;

    public Tenant GetCurrentUser()
    {
        var id = CurrentUserId;
        // Single throws unless exactly one user has this id.
        return dbContext.Users.Single(x => x.Id == id);
    }

    public async Task<List<Reservation>> GetCurrentUserReservations()
    {
        var id = CurrentUserId;
        // AsNoTracking: the context does not track these objects, so changes made to them are not
        // saved.
        return await dbContext.Reservations.AsNoTracking().Where(x => x.TenantId == id).ToListAsync();
    }
}
