/*
 * Hosts the program in memory through WebApplicationFactory. Helpers build clients with or without
 * a bearer token, register and log in users, start the program a second time, connect to SignalR
 * hubs, and drop the database on disposal.
 */
using System.Net.Http.Headers;
using System.Net.Http.Json;
using Microsoft.AspNetCore.Http.Connections;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace Tests;
// Runs the program under test on a PostgreSQL database of its own; compiled into the tests of both programs.
public class ProgramFixture<TUser, TContext> : IDisposable where TUser : IdentityUser where TContext : DbContext
{
    public WebApplicationFactory<Program> Factory { get; }

    public ProgramFixture()
    {
        // The factory starts its host lazily, so the program reads this name on first use. A
        // fixture built later in the same process replaces the variable for any host that has not
        // yet started.
        Environment.SetEnvironmentVariable("DB_PATH", "test_" + Guid.NewGuid().ToString("N"));
        Factory = new WebApplicationFactory<Program>();
    }

    public HttpClient Client(string? token = null)
    {
        var client = Factory.CreateClient();
        if (token is not null)
        {
            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
        }
        return client;
    }

    // Signs up and in over HTTP; Admin is granted outside the program, as the operator's SQL grants it.
    public async Task<HttpClient> SignIn(Dictionary<string, string> register, bool admin)
    {
        var client = Client();
        (await client.PostAsJsonAsync("api/Account/Register", register)).EnsureSuccessStatusCode();
        if (admin)
        {
            using var scope = Factory.Services.CreateScope();
            var users = scope.ServiceProvider.GetRequiredService<UserManager<TUser>>();
            // Admin must be granted before login, because the token's roles are read at login; a
            // later grant would not reach this token.
            await users.AddToRoleAsync((await users.FindByEmailAsync(register["Email"]))!, "Admin");
        }
        var login = await client.PostAsJsonAsync("api/Account/Login", new { Email = register["Email"], Password = register["Password"] });
        var body = await login.EnsureSuccessStatusCode().Content.ReadFromJsonAsync<Dictionary<string, string>>();
        return Client(body!["token"]);
    }

    // Starts the program a second time on the database the first start created.
    public async Task StartAgain(string hubPath)
    {
        // Forces the first host to start and create the database, so the second start meets a
        // database that already exists.
        Client();
        using var second = new WebApplicationFactory<Program>();
        var client = second.CreateClient();
        (await client.GetAsync("swagger/v1/swagger.json")).EnsureSuccessStatusCode();
        (await client.PostAsync($"{hubPath}/negotiate?negotiateVersion=1", null)).EnsureSuccessStatusCode();
    }

    public async Task<HubConnection> Hub(string path)
    {
        var server = Factory.Server;
        var hub = new HubConnectionBuilder().WithUrl(new Uri(server.BaseAddress, path), options =>
        {
            // The test server has no network socket, so hub requests go through its in-memory
            // handler, and long polling keeps every hub request on plain HTTP through that
            // handler.
            options.HttpMessageHandlerFactory = _ => server.CreateHandler();
            options.Transports = HttpTransportType.LongPolling;
        }).Build();
        await hub.StartAsync();
        return hub;
    }

    public void Dispose()
    {
        using (var scope = Factory.Services.CreateScope())
        {
            // Drops this fixture's database while the host's services are still available, before
            // the host is disposed.
            scope.ServiceProvider.GetRequiredService<TContext>().Database.EnsureDeleted();
        }
        Factory.Dispose();
    }
}
