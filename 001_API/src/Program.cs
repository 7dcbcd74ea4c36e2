/*
 * Configures and starts the web host: JWT bearer authentication over Identity storage, PostgreSQL
 * through EF Core, Swagger, a CORS policy for a local React front end, SignalR hubs and the app's
 * services. Before serving, it creates the database if absent, seeds three roles only on that
 * first creation, and runs clubhouse setup on every start. The reservation and balance hubs are
 * mapped at the paths clients subscribe to for change notifications.
 */
using API;
using API.Data;
using API.Entities;
using API.Hubs;
using API.Models;
using API.Services;
using API.Tablets;
using AutoMapper;
using Microsoft.AspNetCore.Authentication.JwtBearer;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Identity.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore;
using Microsoft.IdentityModel.Tokens;
using Microsoft.OpenApi.Models;
using Swashbuckle.AspNetCore.Filters;
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using System.Text;

// Set before any database use; it switches Npgsql to its legacy timestamp handling for DateTime
// values.
AppContext.SetSwitch("Npgsql.EnableLegacyTimestampBehavior", true);

var builder = WebApplication.CreateBuilder(args);

// Add services to the container.

builder.Services.AddControllers();
builder.Services.AddEndpointsApiExplorer();
builder.Services.AddAutoMapper(typeof(MappingProfiles));
// Identity first: it sets cookie default schemes that the JWT defaults below must override.
builder.Services.AddIdentity<Tenant, IdentityRole>()
.AddEntityFrameworkStores<ApplicationDbContext>();

var JWTSettings = builder.Configuration.GetSection("JWTSettings");
builder.Services.AddAuthentication(options =>
{
    // Every default scheme, including challenge and forbid, is JWT bearer, so a missing token
    // yields 401 and Forbid() yields 403 instead of a redirect.
    options.DefaultAuthenticateScheme =
    options.DefaultChallengeScheme =
    options.DefaultForbidScheme =
    options.DefaultScheme =
    options.DefaultSignInScheme =
    options.DefaultSignOutScheme = JwtBearerDefaults.AuthenticationScheme;

}).AddJwtBearer(options =>
{
    // Issuer, audience, lifetime and signature are all checked against JWTSettings, and tokens
    // verify only when signed with these same UTF-8 key bytes. Roles are read from ClaimTypes.Role
    // claims, which [Authorize(Roles)] and User.IsInRole use.
    options.TokenValidationParameters = new TokenValidationParameters
    {
        ValidateIssuer = true,
        ValidIssuer = JWTSettings["Issuer"],
        ValidateAudience = true,
        ValidAudience = JWTSettings["Audience"],
        RoleClaimType = ClaimTypes.Role,
        ValidateLifetime = true,
        ValidateIssuerSigningKey = true,
        IssuerSigningKey = new SymmetricSecurityKey(
            Encoding.UTF8.GetBytes(JWTSettings["SigningKey"])
        )
    };
});
builder.Services.AddAuthorization();
// DB_PATH names the database and falls back to a default name. It is appended to the Postgres
// connection string as Database=.
var dbPath = Environment.GetEnvironmentVariable("DB_PATH") ?? "clubhouse.db";
builder.Services.AddDbContext<ApplicationDbContext>(options =>
{
    options.UseNpgsql(connectionString: $"{builder.Configuration.GetConnectionString("Postgres")};Database={dbPath}");
});

builder.Services.AddSwaggerGen(options =>
{
    options.OperationFilter<SecurityRequirementsOperationFilter>();
    // Declared as an ApiKey header, so Swagger sends the value exactly as typed and it must
    // include the Bearer prefix.
    options.AddSecurityDefinition("Bearer", new ()
    {
        Description = @"Standard Authorization Header Using The Bearer Scheme. Eg: Bearer Skynet",
        In = ParameterLocation.Header,
        Name = "Authorization",
        Type = SecuritySchemeType.ApiKey,
    });
});

builder.Services.AddCors(options =>
{
    options.AddPolicy("AllowReactApp", builder =>
    {
        // AllowCredentials cannot be combined with any-origin, so this single origin is listed
        // explicitly.
        builder.WithOrigins("http://localhost:3000")
               .AllowAnyMethod()
               .AllowAnyHeader()
               .AllowCredentials();
    });
});

// Add dependency injection

builder.Services.AddSignalR();

builder.Services.AddScoped<AgoraCommands>();
builder.Services.AddScoped<ClubhouseService>();
builder.Services.AddScoped<EmailService>();
builder.Services.AddScoped<TenantService>();
builder.Services.AddScoped<ReservationHub>();
builder.Services.AddScoped<BalanceHub>();
builder.Services.AddSingleton<JWTTokenGenerator>();

var app = builder.Build();

// Because of using var, this scope lives until the program ends; startup work resolves its
// services from it.
using var scope = app.Services.CreateScope();
var services = scope.ServiceProvider;
var dbContext = services.GetRequiredService<ApplicationDbContext>();
// EnsureCreatedAsync returns true only when it created the database, so the roles are inserted
// once and not again on later starts.
if (await dbContext.Database.EnsureCreatedAsync())
{
var initialRoles = await dbContext.Database.ExecuteSqlRawAsync(
    $@"
    INSERT INTO AspNetRoles (Id, Name, NormalizedName) VALUES ('2a098c9b-9a02-4195-9cb6-7429ae180019', 'Admin', 'ADMIN');
    INSERT INTO AspNetRoles (Id, Name, NormalizedName) VALUES ('0634ea7c-0f99-4a1e-821b-665d56e550d2', 'User', 'USER');
    INSERT INTO AspNetRoles (Id, Name, NormalizedName) VALUES ('d3340d05-add5-431e-8e52-e1a0be720b73', 'Moderator', 'MODERATOR');
");
// Prints the value that ExecuteSqlRawAsync returns.
Console.WriteLine(initialRoles);
}
var clubhouseService = services.GetRequiredService<ClubhouseService>();
// Runs on every start, after the database is known to exist.
await clubhouseService.SetUpClubhouseName();

app.UseSwagger();
app.UseSwaggerUI();

// Order matters: CORS first, then authentication to build User from the token, then authorization
// to check roles against it.
app.UseCors("AllowReactApp");
app.UseHttpsRedirection();
app.UseAuthentication();
app.UseAuthorization();
// Controllers broadcast through these hubs after each reservation change, and clients listen at
// these paths.
app.MapHub<ReservationHub>("/reservationHub");
app.MapHub<BalanceHub>("/balanceHub");
app.MapControllers();

app.Run();
