/*
 * Entity Framework context for the clubhouse program. It holds Identity's tables keyed on Tenant,
 * plus reservations and transactions, and lowers every table and column name to lower case once
 * the base model is built.
 */
using API.Entities;
using API.Models;
using Microsoft.AspNetCore.Identity.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore;

namespace API.Data;
public class ApplicationDbContext(DbContextOptions<ApplicationDbContext> options) : IdentityDbContext<Tenant>(options)
{
    public DbSet<Reservation> Reservations => Set<Reservation>();
    public DbSet<Transaction> Transactions => Set<Transaction>();

    protected override void OnModelCreating(ModelBuilder builder)
    {
        // The lowering loop must run after this call so that it also covers Identity's tables.
        base.OnModelCreating(builder);
        // The given SQL in Program.cs names tables and columns unquoted, which PostgreSQL reads in lower case.
        foreach (var entity in builder.Model.GetEntityTypes())
        {
            entity.SetTableName(entity.GetTableName()!.ToLowerInvariant());
            foreach (var property in entity.GetProperties())
            {
                property.SetColumnName(property.GetColumnName().ToLowerInvariant());
            }
        }
    }
}
