/*
 * Entity Framework context for the parking program. It holds Identity's tables keyed on User, plus
 * sessions, slots, reservations, transactions and cars, and seeds the Admin and User roles into
 * the model.
 */
using API.Models;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Identity.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore;

namespace API.Data;
public class ParkingSystemDbContext(DbContextOptions<ParkingSystemDbContext> options) : IdentityDbContext<User>(options)
{
    public DbSet<ParkingSession> ParkingSessions => Set<ParkingSession>();
    public DbSet<ParkingSlot> ParkingSlots => Set<ParkingSlot>();
    public DbSet<Reservation> Reservations => Set<Reservation>();
    public DbSet<Transaction> Transactions => Set<Transaction>();
    public DbSet<Car> Cars => Set<Car>();

    protected override void OnModelCreating(ModelBuilder builder)
    {
        base.OnModelCreating(builder);
        // Fixed ids and concurrency stamps keep the seed data the same on every model build, so it
        // becomes part of the schema that EnsureCreated writes.
        builder.Entity<IdentityRole>().HasData(
            new IdentityRole { Id = "2a098c9b-9a02-4195-9cb6-7429ae180019", Name = "Admin", NormalizedName = "ADMIN", ConcurrencyStamp = "admin" },
            new IdentityRole { Id = "0634ea7c-0f99-4a1e-821b-665d56e550d2", Name = "User", NormalizedName = "USER", ConcurrencyStamp = "user" });
    }
}
