/*
 * Starts the parking API with controllers, Identity on the PostgreSQL context, JWT bearer as every
 * default scheme, Swagger, CORS, SignalR and the app services. It then creates the database if it
 * is absent and maps the session hub and the controllers.
 */
using API.Data;
using API.Hubs;
using API.Models;
using API.Services;
using Microsoft.AspNetCore.Authentication.JwtBearer;
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;
using Microsoft.IdentityModel.Tokens;
using Microsoft.OpenApi.Models;
using Swashbuckle.AspNetCore.Filters;
using System.Security.Claims;
using System.Text;

// Switches Npgsql to its legacy DateTime handling, so DateTime values of any Kind are accepted
// when written. It is set first so that it is in place before any Npgsql code runs.
AppContext.SetSwitch("Npgsql.EnableLegacyTimestampBehavior", true);

var builder = WebApplication.CreateBuilder(args);

// Add services to the container.

builder.Services.AddControllers();
builder.Services.AddEndpointsApiExplorer();
// Identity first: it sets cookie default schemes that the JWT defaults below must override.
builder.Services.AddIdentity<User, IdentityRole>()
.AddEntityFrameworkStores<ParkingSystemDbContext>();

var JWTSettings = builder.Configuration.GetSection("JWTSettings");
builder.Services.AddAuthentication(options =>
{
    // Every default scheme is JWT bearer, so a missing or bad token gets 401 and a missing role
    // gets 403, instead of Identity's cookie redirects.
    options.DefaultAuthenticateScheme =
    options.DefaultChallengeScheme =
    options.DefaultForbidScheme =
    options.DefaultScheme =
    options.DefaultSignInScheme =
    options.DefaultSignOutScheme = JwtBearerDefaults.AuthenticationScheme;

}).AddJwtBearer(options =>
{
    // A token passes only if it has the configured issuer and audience, has not expired, and is
    // signed with the same SigningKey bytes that JWTTokenGenerator uses.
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
            Encoding.UTF8.GetBytes(JWTSettings["SigningKey"]!)
        )
    };
});
builder.Services.AddAuthorization();
var dbPath = Environment.GetEnvironmentVariable("DB_PATH") ?? "parking";
builder.Services.AddDbContext<ParkingSystemDbContext>(options =>
{
    // DB_PATH, or parking when it is unset, is appended as the Database key after the configured
    // Postgres connection string; the test fixture sets a fresh name for each fixture.
    options.UseNpgsql(connectionString: $"{builder.Configuration.GetConnectionString("Postgres")};Database={dbPath}");
});

builder.Services.AddSwaggerGen(options =>
{
    options.OperationFilter<SecurityRequirementsOperationFilter>();
    options.AddSecurityDefinition("Bearer", new()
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
        builder.WithOrigins("http://localhost:3000")
               .AllowAnyMethod()
               .AllowAnyHeader()
               .AllowCredentials();
    });
});

// Add dependency injection

builder.Services.AddSignalR();

builder.Services.AddScoped<ParkingSessionService>();
builder.Services.AddScoped<ParkingService>();
builder.Services.AddSingleton<JWTTokenGenerator>();

var app = builder.Build();

// EnsureCreated builds the schema and the seed only when the database is absent. On a later start
// against an existing database it changes nothing, even if the model has changed.
using (var scope = app.Services.CreateScope())
{
    // The roles Admin and User are seeded through the model with the schema.
    await scope.ServiceProvider.GetRequiredService<ParkingSystemDbContext>().Database.EnsureCreatedAsync();
}

app.UseSwagger();
app.UseSwaggerUI();

// CORS runs before authentication so that preflight requests get their headers, and authentication
// runs before authorization so that policies see the user.
app.UseCors("AllowReactApp");
app.UseHttpsRedirection();
app.UseAuthentication();
app.UseAuthorization();
app.MapHub<ParkingSessionHub>("/parkingSessionHub");
app.MapControllers();

app.Run();
