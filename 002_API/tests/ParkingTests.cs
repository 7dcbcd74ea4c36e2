/*
 * Integration tests that drive the parking API over HTTP and SignalR through a shared
 * ParkingFixture, reading responses as raw JSON. Because IClassFixture gives every test the same
 * host and database, each test first creates its own slot, uses fresh random plates and users, and
 * checks counts against its own baseline or with lower bounds rather than as absolute totals.
 * Anonymous calls go through fixture.Client(), while SignIn returns a client carrying a bearer
 * token for a newly registered user or admin.
 */
using System.IdentityModel.Tokens.Jwt;
using System.Net;
using System.Net.Http.Json;
using System.Security.Claims;
using System.Text.Json;
using API.Data;
using API.Models;
using Microsoft.AspNetCore.SignalR.Client;

namespace Tests;
public class ParkingFixture : ProgramFixture<User, ParkingSystemDbContext>
{
    /// <summary>
    /// Every call registers a new account, since the email is built from a fresh GUID; the other
    /// fields are fixed.
    /// </summary>
    public Task<HttpClient> SignIn(bool admin = false) => SignIn(new Dictionary<string, string>
    {
        ["FullName"] = "Ann Lee", ["Email"] = $"{Guid.NewGuid():N}@example.com", ["Password"] = "Passw0rd!", ["PhoneNumber"] = "555",
    }, admin);
}

public class ParkingTests(ParkingFixture fixture) : IClassFixture<ParkingFixture>
{
    /// <summary>
    /// Eight hex digits of a new GUID, also reused as a unique slot name.
    /// </summary>
    private static string NewPlate() => Guid.NewGuid().ToString("N")[..8];

    /// <summary>
    /// Takes the full path including the api/ prefix, unlike Post; GetFromJsonAsync throws on a
    /// non-success status, so a failed read fails the test.
    /// </summary>
    private static async Task<JsonElement> Get(HttpClient client, string path) => await client.GetFromJsonAsync<JsonElement>(path);

    /// <summary>
    /// Prepends api/ to the path and returns the response unchecked, so each caller decides whether
    /// a failure status is expected.
    /// </summary>
    private static async Task<HttpResponseMessage> Post(HttpClient client, string path, object body) => await client.PostAsJsonAsync($"api/{path}", body);

    private static async Task<string> Text(HttpResponseMessage response) => await response.Content.ReadAsStringAsync();

    /// <summary>
    /// Creates an available level-1 slot as admin and returns its id; a failing create throws
    /// through EnsureSuccessStatusCode.
    /// </summary>
    private static async Task<Guid> NewSlot(HttpClient admin)
    {
        var created = await Post(admin, "ParkingSlot/Create", new { Level = 1, SlotName = NewPlate(), IsAvailable = true });
        return (await created.EnsureSuccessStatusCode().Content.ReadFromJsonAsync<JsonElement>()).GetProperty("id").GetGuid();
    }

    /// <summary>
    /// Called on an anonymous client, so the counter needs no sign-in.
    /// </summary>
    private async Task<int> SlotsLeft() => (await Get(fixture.Client(), "api/ParkingSession/GetParkingSlotsLeft")).GetProperty("availableSlots").GetInt32();

    [Fact]
    public async Task P0_SecondStartOnTheSameDatabase_ServesSwaggerAndHub()
        => await fixture.StartAgain("parkingSessionHub");

    [Fact]
    public async Task P1_SignIn_TokenCarriesIdAndRole_AdminEndpointsRefuseOthers()
    {
        var user = await fixture.SignIn();
        // ReadJwtToken only parses the token without validating it, which is enough to inspect its
        // claims.
        var claims = new JwtSecurityTokenHandler().ReadJwtToken(user.DefaultRequestHeaders.Authorization!.Parameter).Claims.ToList();

        Assert.Contains(claims, c => c.Type == ClaimTypes.Role && c.Value == "User");
        Assert.Contains(claims, c => c.Type == ClaimTypes.NameIdentifier);
        foreach (var path in new[] { "ParkingSlot/GetAll", "ParkingSession/GetDashboardStats", "Reservation/GetAllReservations", "Transaction/GetAllTransactions" })
        {
            // On each admin endpoint a signed-in non-admin is expected to get 403 and an anonymous
            // caller 401.
            Assert.Equal(HttpStatusCode.Forbidden, (await user.GetAsync($"api/{path}")).StatusCode);
            Assert.Equal(HttpStatusCode.Unauthorized, (await fixture.Client().GetAsync($"api/{path}")).StatusCode);
        }
    }

    [Fact]
    public async Task P2_Enter_TakesAFreeSlot_NoneLeftIs400()
    {
        var admin = await fixture.SignIn(admin: true);
        await NewSlot(admin);
        var client = fixture.Client();
        // Fills every free slot, including those left by other tests; the cap of 50 stops the loop
        // if the counter never reaches zero, and NewSlot guarantees at least one entry succeeds.
        // Because this leaves the lot full, the other tests create a slot of their own before
        // entering.
        for (var cars = 0; cars < 50 && await SlotsLeft() > 0; cars++)
        {
            (await Post(client, "ParkingSession/EnterParking", new { LicensePlate = NewPlate() })).EnsureSuccessStatusCode();
        }

        // With no slot both available and unoccupied, EnterParking returns false, which the
        // endpoint is expected to report as 400.
        var refused = await Post(client, "ParkingSession/EnterParking", new { LicensePlate = NewPlate() });
        Assert.Equal(HttpStatusCode.BadRequest, refused.StatusCode);
        Assert.Equal(0, await SlotsLeft());
    }

    [Fact]
    public async Task P3_P9_Pay_ChargesEachStartedHour_Once_RecordsTheTransaction()
    {
        var admin = await fixture.SignIn(admin: true);
        await NewSlot(admin);
        var plate = NewPlate();
        var client = fixture.Client();
        await Post(client, "ParkingSession/EnterParking", new { LicensePlate = plate });

        // Paying moments after entry still bills one started hour because elapsed time is rounded
        // up; the expected text and the amount of 2 follow from the host's hourly rate.
        Assert.Contains("fee 2€", await Text(await Post(client, "ParkingSession/PayForParking", new { LicensePlate = plate })));
        // The session is already marked paid, so a second payment is refused.
        Assert.Equal(HttpStatusCode.BadRequest, (await Post(client, "ParkingSession/PayForParking", new { LicensePlate = plate })).StatusCode);
        // A plate that never entered has no active session and is refused the same way.
        Assert.Equal(HttpStatusCode.BadRequest, (await Post(client, "ParkingSession/PayForParking", new { LicensePlate = NewPlate() })).StatusCode);
        // Single also checks that the payment produced exactly one recent transaction for this
        // plate.
        var transaction = (await Get(admin, "api/Transaction/GetLastTransactions")).EnumerateArray().Single(t => t.GetProperty("licensePlate").GetString() == plate);
        Assert.Equal(2m, transaction.GetProperty("amount").GetDecimal());
        Assert.Contains(plate, await Text(await admin.GetAsync("api/Transaction/GetAllTransactions")));
    }

    [Fact]
    public async Task P4_P5_Exit_OnlyOncePaid_FreesTheSlot()
    {
        await NewSlot(await fixture.SignIn(admin: true));
        var plate = NewPlate();
        var client = fixture.Client();
        // Measured after NewSlot, so the baseline already includes the new slot, and slots
        // occupied by other tests cancel out in the difference.
        var left = await SlotsLeft();
        await Post(client, "ParkingSession/EnterParking", new { LicensePlate = plate });
        Assert.Equal(left - 1, await SlotsLeft());

        // Exit is refused while the session is unpaid, and the slot stays occupied.
        var refused = await Post(client, "ParkingSession/ExitParking", new { LicensePlate = plate });
        Assert.Equal(HttpStatusCode.BadRequest, refused.StatusCode);
        Assert.Contains("not been paid", await Text(refused));
        await Post(client, "ParkingSession/PayForParking", new { LicensePlate = plate });
        Assert.Contains("can leave", await Text((await Post(client, "ParkingSession/ExitParking", new { LicensePlate = plate })).EnsureSuccessStatusCode()));
        // Only a paid exit clears IsOccupied, so the counter returns to the baseline.
        Assert.Equal(left, await SlotsLeft());
    }

    [Fact]
    public async Task P6_Statistics_CountTheDaysSessions()
    {
        var admin = await fixture.SignIn(admin: true);
        await NewSlot(admin);
        var plate = NewPlate();
        var client = fixture.Client();
        // Run in this order, the three actions give one complete session, and each must succeed.
        foreach (var action in new[] { "EnterParking", "PayForParking", "ExitParking" })
        {
            (await Post(client, $"ParkingSession/{action}", new { LicensePlate = plate })).EnsureSuccessStatusCode();
        }

        // Only lower bounds are checked, because sessions from other tests in the shared database
        // count too; this endpoint answers with a bare number rather than an object.
        Assert.True((await Get(admin, "api/ParkingSession/GetParkinsSessionForCurrentDay")).GetInt32() >= 1);
        Assert.True((await Get(admin, "api/ParkingSession/GetActiveSessionsCount")).GetProperty("activeSessions").GetInt32() >= 0);
        var stats = await Get(admin, "api/ParkingSession/GetDashboardStats");
        // totalSlots must match the length of the admin slot list.
        Assert.Equal((await Get(admin, "api/ParkingSlot/GetAll")).GetArrayLength(), stats.GetProperty("totalSlots").GetInt32());
        var session = (await Get(admin, "api/ParkingSession/GetAllParkingSessions")).EnumerateArray().Single(s => s.GetProperty("licensePlate").GetString() == plate);
        // The slot used by this test's session, matched through its slotName, must appear in the
        // usage statistics.
        Assert.Contains(stats.GetProperty("slotUsageStats").EnumerateArray(), s => s.GetProperty("slotName").GetString() == session.GetProperty("slotName").GetString());
    }

    [Fact]
    public async Task P7_Slots_CreateReadUpdateDelete()
    {
        var admin = await fixture.SignIn(admin: true);
        var id = await NewSlot(admin);

        (await admin.PutAsJsonAsync($"api/ParkingSlot/Update/{id}", new { Level = 2, SlotName = "B7", IsAvailable = false })).EnsureSuccessStatusCode();
        // Reading the new name back shows the update was stored.
        Assert.Equal("B7", (await Get(admin, $"api/ParkingSlot/GetById/{id}")).GetProperty("slotName").GetString());
        Assert.Contains((await Get(admin, "api/ParkingSlot/GetAll")).EnumerateArray(), s => s.GetProperty("id").GetGuid() == id);
        (await admin.DeleteAsync($"api/ParkingSlot/Delete/{id}")).EnsureSuccessStatusCode();
        // After deletion, the lookup by id is expected to answer 404.
        Assert.Equal(HttpStatusCode.NotFound, (await admin.GetAsync($"api/ParkingSlot/GetById/{id}")).StatusCode);
    }

    [Fact]
    public async Task P8_P10_Reserve_WithOwnCar_ApproveTakesTheSlot_OnlyItsCancelFreesIt()
    {
        var admin = await fixture.SignIn(admin: true);
        var slot = await NewSlot(admin);
        var user = await fixture.SignIn();
        // Each user is newly registered, so a fixed plate such as CA1234 cannot clash with another
        // test's car.
        var car = (await (await Post(user, "Car/AddCar", new { LicensePlate = "CA1234", Make = "VW", Model = "Golf" })).Content.ReadFromJsonAsync<JsonElement>()).GetProperty("id").GetGuid();
        var start = DateTime.Now.AddHours(1);
        (await Post(user, "Reservation/ProposeReservation", new { SlotId = slot, CarId = car, ReservationTime = start, EndTime = start.AddHours(2) })).EnsureSuccessStatusCode();
        // The user's list is filtered by car plate to pick out the reservation just proposed.
        var id = (await Get(user, "api/Reservation/GetUserReservations")).EnumerateArray().Single(r => r.GetProperty("carLicensePlate").GetString() == "CA1234").GetProperty("id").GetGuid();
        // A second user proposes the same slot and window; ProposeReservation rejects only a
        // missing or occupied slot, so both proposals are stored.
        var rival = await fixture.SignIn();
        var rivalCar = (await (await Post(rival, "Car/AddCar", new { LicensePlate = "CB1234", Make = "VW", Model = "Golf" })).Content.ReadFromJsonAsync<JsonElement>()).GetProperty("id").GetGuid();
        (await Post(rival, "Reservation/ProposeReservation", new { SlotId = slot, CarId = rivalCar, ReservationTime = start, EndTime = start.AddHours(2) })).EnsureSuccessStatusCode();
        // The rival is a fresh account holding just this one reservation, so index 0 is it.
        var rivalId = (await Get(rival, "api/Reservation/GetUserReservations"))[0].GetProperty("id").GetGuid();
        Assert.Contains((await Get(admin, "api/Reservation/GetAllReservations")).EnumerateArray(), r => r.GetProperty("id").GetGuid() == id);
        Assert.Contains((await Get(admin, "api/Reservation/GetLastProposedReservations")).EnumerateArray(), r => r.GetProperty("id").GetGuid() == id);

        // An unknown id makes ApproveReservation return false, which the endpoint is expected to
        // report as 400.
        Assert.Equal(HttpStatusCode.BadRequest, (await Post(admin, "Reservation/ApproveReservation", new { ReservationId = Guid.NewGuid(), IsApproved = true })).StatusCode);
        (await Post(admin, "Reservation/ApproveReservation", new { ReservationId = id, IsApproved = true })).EnsureSuccessStatusCode();
        // Approval cleared the slot's IsAvailable, so it drops out of the available list.
        Assert.DoesNotContain((await Get(user, "api/Reservation/GetAvailableSlots")).EnumerateArray(), s => s.GetProperty("id").GetGuid() == slot);
        (await Post(rival, "Reservation/CancelReservation", new { ReservationId = rivalId })).EnsureSuccessStatusCode();
        // Cancelling the rival's unapproved proposal leaves the slot unavailable, and so does
        // deleting it below.
        Assert.DoesNotContain((await Get(user, "api/Reservation/GetAvailableSlots")).EnumerateArray(), s => s.GetProperty("id").GetGuid() == slot);
        (await admin.DeleteAsync($"api/Reservation/DeleteReservation/{rivalId}")).EnsureSuccessStatusCode();
        Assert.DoesNotContain((await Get(user, "api/Reservation/GetAvailableSlots")).EnumerateArray(), s => s.GetProperty("id").GetGuid() == slot);
        // A different user cancelling someone else's reservation is expected to get 404.
        Assert.Equal(HttpStatusCode.NotFound, (await Post(await fixture.SignIn(), "Reservation/CancelReservation", new { ReservationId = id })).StatusCode);
        (await Post(user, "Reservation/CancelReservation", new { ReservationId = id })).EnsureSuccessStatusCode();
        // Only cancelling the approved reservation itself brings the slot back.
        Assert.Contains((await Get(user, "api/Reservation/GetAvailableSlots")).EnumerateArray(), s => s.GetProperty("id").GetGuid() == slot);
        (await admin.DeleteAsync($"api/Reservation/DeleteReservation/{id}")).EnsureSuccessStatusCode();
        // After the user's reservation is deleted, their list is expected to be empty.
        Assert.Equal(0, (await Get(user, "api/Reservation/GetUserReservations")).GetArrayLength());
    }

    [Fact]
    public async Task P11_Hub_SendsTheCounters()
    {
        await NewSlot(await fixture.SignIn(admin: true));
        await using var hub = await fixture.Hub("/parkingSessionHub");
        // One TaskCompletionSource per hub message name, each completing with the first value
        // received.
        var counters = new[] { "UpdateAvailableSlots", "UpdateActiveSessions", "UpdateParkingSessionsToday" }
            .ToDictionary(name => name, _ => new TaskCompletionSource<int>());
        foreach (var (name, received) in counters)
        {
            // TrySetResult ignores later messages instead of throwing, since a counter may be sent
            // several times; the handlers are registered before any parking action, so no update
            // is missed.
            hub.On<int>(name, count => received.TrySetResult(count));
        }

        var plate = NewPlate();
        foreach (var action in new[] { "EnterParking", "PayForParking", "ExitParking" })
        {
            (await Post(fixture.Client(), $"ParkingSession/{action}", new { LicensePlate = plate })).EnsureSuccessStatusCode();
        }
        // Passes only if all three counters arrive within ten seconds, otherwise WaitAsync throws
        // a TimeoutException; the counter values themselves are not checked.
        await Task.WhenAll(counters.Values.Select(c => c.Task)).WaitAsync(TimeSpan.FromSeconds(10));
    }
}
