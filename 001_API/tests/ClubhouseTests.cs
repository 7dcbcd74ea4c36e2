/*
 * Integration tests of the clubhouse reservation API. They run in process against a fresh
 * PostgreSQL database and a local SMTP listener, which ClubhouseFixture sets up once for the whole
 * class. Each test signs in new users and drives the reservation and transaction endpoints over
 * HTTP. It then checks status codes, ledger rows read by an admin, captured mails and hub
 * notifications. Every test shares the same database and mailbox, so assertions find rows and
 * mails by id or address instead of counting them.
 */
using System.IdentityModel.Tokens.Jwt;
using System.Net;
using System.Net.Http.Json;
using System.Security.Claims;
using System.Text.Json;
using API.Data;
using API.Entities;
using API.Models;
using Microsoft.AspNetCore.SignalR.Client;

namespace Tests;
public class ClubhouseFixture : ProgramFixture<Tenant, ApplicationDbContext>
{
    public SmtpListener Smtp { get; } = new();

    /// <summary>
    /// Smtp is built before this body runs, so its port is already known. The variable overrides
    /// the Smtp:Port setting when the program starts, and the factory delays that start until first
    /// use.
    /// </summary>
    public ClubhouseFixture() => Environment.SetEnvironmentVariable("Smtp__Port", Smtp.Port.ToString());

    /// <summary>
    /// Registers with fixed profile data and the given email. The email must be new, because
    /// registration has to succeed.
    /// </summary>
    public Task<HttpClient> SignIn(string email, bool admin = false) => SignIn(new Dictionary<string, string>
    {
        ["FirstName"] = "Ann", ["LastName"] = "Lee", ["Email"] = email, ["Password"] = "Passw0rd!",
        ["HoaNumber"] = "7", ["HouseNumber"] = "12", ["PhoneNumber"] = "555",
    }, admin);
}

public class ClubhouseTests(ClubhouseFixture fixture) : IClassFixture<ClubhouseFixture>
{
    /// <summary>
    /// Unique on every call, so users never collide in the shared database.
    /// </summary>
    private static string NewEmail() => $"{Guid.NewGuid():N}@example.com";

    private static async Task<JsonElement[]> Get(HttpClient client, string path) => (await client.GetFromJsonAsync<JsonElement[]>(path))!;

    private async Task<HttpResponseMessage> Post(HttpClient client, string action, object body) =>
        await client.PostAsJsonAsync($"api/Reservation/{action}", body);

    private static async Task<Guid> Propose(HttpClient tenant, int inDays)
    {
        // Worked example: with inDays 3 and today's UTC date D, the booking runs from 18:00 to
        // 22:00 on D+3 at a cost of 50.
        var start = DateTime.UtcNow.Date.AddDays(inDays).AddHours(18);
        var body = new { Start = start, End = start.AddHours(4), Cost = 50m, Capacity = 20 };
        (await tenant.PostAsJsonAsync("api/Reservation/ProposeReservation", body)).EnsureSuccessStatusCode();
        // Treats the last listed reservation as the new one, so it relies on the listing putting
        // the newest last.
        return (await Get(tenant, "api/Reservation/GetUserReservations")).Last().GetProperty("id").GetGuid();
    }

    /// <summary>
    /// Single fails the test unless exactly one row matches both the reservation and the action,
    /// which is how the tests check that a refund happens once. The action name is compared as its
    /// enum number; Declined, for example, is 1.
    /// </summary>
    private async Task<JsonElement> TransactionOf(Guid reservationId, string action) =>
        (await Get(await fixture.SignIn(NewEmail(), admin: true), "api/Transaction/GetAllTransactions"))
        .Single(t => t.GetProperty("reservationId").GetGuid() == reservationId && t.GetProperty("action").GetInt32() == (int)Enum.Parse<TransactionActions>(action));

    /// <summary>
    /// Searches the raw captured mail text for the To header and for a subject that starts with
    /// Clubhouse, the name the test configuration is expected to supply.
    /// </summary>
    private bool Mailed(string email, string subject) =>
        fixture.Smtp.Messages.Any(m => m.Contains($"To: {email}") && m.Contains($"Subject: Clubhouse: {subject}"));

    [Fact]
    public async Task C0_SecondStartOnTheSameDatabase_ServesSwaggerAndHubs()
        => await fixture.StartAgain("balanceHub");

    [Fact]
    public async Task C1_SignIn_TokenCarriesIdEmailAndRole_NoTokenIs401()
    {
        var email = NewEmail();
        var tenant = await fixture.SignIn(email);
        // Reads the claims out of the client's bearer token without validating it.
        var claims = new JwtSecurityTokenHandler().ReadJwtToken(tenant.DefaultRequestHeaders.Authorization!.Parameter).Claims.ToList();

        Assert.Contains(claims, c => c.Type == ClaimTypes.Email && c.Value == email);
        Assert.Contains(claims, c => c.Type == ClaimTypes.Role && c.Value == "User");
        Assert.Contains(claims, c => c.Type == ClaimTypes.NameIdentifier);
        // fixture.Client() sends no token, so the protected listing must answer 401.
        Assert.Equal(HttpStatusCode.Unauthorized, (await fixture.Client().GetAsync("api/Reservation/GetAllReservations")).StatusCode);
    }

    [Fact]
    public async Task C2_C12_Propose_StoresProposed_ChargesTheCost_MailsTheTenant()
    {
        var email = NewEmail();
        var id = await Propose(await fixture.SignIn(email), 3);

        // A proposal of cost 50 is recorded as -50.
        Assert.Equal(-50m, (await TransactionOf(id, "Proposed")).GetProperty("cost").GetDecimal());
        Assert.True(Mailed(email, "New reservation"));
        Assert.True(Mailed(email, "Reservation proposed"));
    }

    [Fact]
    public async Task C3_Decline_RefundsOnceAndMails_UnknownIs400()
    {
        var email = NewEmail();
        var id = await Propose(await fixture.SignIn(email), 3);
        var admin = await fixture.SignIn(NewEmail(), admin: true);

        (await Post(admin, "ApproveReservation", new { ReservationId = id, IsApproved = false })).EnsureSuccessStatusCode();
        Assert.Equal(50m, (await TransactionOf(id, "Declined")).GetProperty("cost").GetDecimal());
        Assert.True(Mailed(email, "Reservation declined"));
        // Declining a second time is refused, and so is an id that matches no reservation.
        Assert.Equal(HttpStatusCode.BadRequest, (await Post(admin, "ApproveReservation", new { ReservationId = id, IsApproved = false })).StatusCode);
        Assert.Equal(HttpStatusCode.BadRequest, (await Post(admin, "ApproveReservation", new { ReservationId = Guid.NewGuid(), IsApproved = true })).StatusCode);
    }

    [Fact]
    public async Task C4_Approve_ListsTheTakenSlot()
    {
        var email = NewEmail();
        var tenant = await fixture.SignIn(email);
        var id = await Propose(tenant, 9);
        var admin = await fixture.SignIn(NewEmail(), admin: true);

        (await Post(admin, "ApproveReservation", new { ReservationId = id, IsApproved = true })).EnsureSuccessStatusCode();
        // Worked example: a booking approved for date D+9 should be listed with startDate
        // "dd-MM-yyyy 18:00" and endDate "dd-MM-yyyy 22:00" for that date.
        var start = DateTime.UtcNow.Date.AddDays(9);
        Assert.Contains(await Get(tenant, "api/Reservation/GetAvailableSlots"), s =>
            s.GetProperty("startDate").GetString() == $"{start:dd-MM-yyyy} 18:00" && s.GetProperty("endDate").GetString() == $"{start:dd-MM-yyyy} 22:00");
        Assert.True(Mailed(email, "Reservation approved"));
    }

    [Fact]
    public async Task C5_UserReservations_HoldOnlyTheTenantsOwn()
    {
        var id = await Propose(await fixture.SignIn(NewEmail()), 3);
        var mine = await Get(await fixture.SignIn(NewEmail()), "api/Reservation/GetUserReservations");

        // A second tenant's own list must not contain the first tenant's reservation.
        Assert.DoesNotContain(mine, r => r.GetProperty("id").GetGuid() == id);
    }

    [Fact]
    public async Task C6_Cancel_RefundsOnceAndMails_OtherTenantIs403_AdminMay_UnknownIs400()
    {
        var email = NewEmail();
        var tenant = await fixture.SignIn(email);
        var id = await Propose(tenant, 3);

        // Order matters: a foreign cancel and an unknown id are tried while the reservation is
        // still open, and after the real cancel a second one must fail.
        Assert.Equal(HttpStatusCode.Forbidden, (await Post(await fixture.SignIn(NewEmail()), "CancelReservation", new { ReservationId = id })).StatusCode);
        Assert.Equal(HttpStatusCode.BadRequest, (await Post(tenant, "CancelReservation", new { ReservationId = Guid.NewGuid() })).StatusCode);
        (await Post(tenant, "CancelReservation", new { ReservationId = id })).EnsureSuccessStatusCode();
        Assert.Equal(HttpStatusCode.BadRequest, (await Post(tenant, "CancelReservation", new { ReservationId = id })).StatusCode);
        Assert.Equal(50m, (await TransactionOf(id, "Cancelled")).GetProperty("cost").GetDecimal());
        Assert.True(Mailed(email, "Reservation cancelled"));
        // A fresh reservation shows that an admin may cancel a tenant's booking.
        var other = await Propose(tenant, 4);
        (await Post(await fixture.SignIn(NewEmail(), admin: true), "CancelReservation", new { ReservationId = other })).EnsureSuccessStatusCode();
    }

    [Fact]
    public async Task C7_Delete_OnlyCancelled()
    {
        var tenant = await fixture.SignIn(NewEmail());
        var id = await Propose(tenant, 3);
        var admin = await fixture.SignIn(NewEmail(), admin: true);

        // The delete is tried while the reservation is still only proposed, so it must fail with
        // this message.
        var refused = await admin.DeleteAsync($"api/Reservation/DeleteReservation/{id}");
        Assert.Equal(HttpStatusCode.BadRequest, refused.StatusCode);
        Assert.Contains("Can't delete non-cancelled reservations!", await refused.Content.ReadAsStringAsync());
        await Post(tenant, "CancelReservation", new { ReservationId = id });
        (await admin.DeleteAsync($"api/Reservation/DeleteReservation/{id}")).EnsureSuccessStatusCode();
        // The tenant's only reservation was deleted, so their list is empty.
        Assert.Empty(await Get(tenant, "api/Reservation/GetUserReservations"));
    }

    [Fact]
    public async Task C8_AllReservations_ForAdminOnly()
    {
        var tenant = await fixture.SignIn(NewEmail());
        var id = await Propose(tenant, 3);

        Assert.Contains(await Get(await fixture.SignIn(NewEmail(), admin: true), "api/Reservation/GetAllReservations"), r => r.GetProperty("id").GetGuid() == id);
        // This tenant is signed in but lacks the Admin role, hence 403.
        Assert.Equal(HttpStatusCode.Forbidden, (await tenant.GetAsync("api/Reservation/GetAllReservations")).StatusCode);
    }

    [Fact]
    public async Task C9_LastProposed_StartWithinTwoDays_WithTheTenant()
    {
        var email = NewEmail();
        var tenant = await fixture.SignIn(email);
        // Worked example: 18:00 on tomorrow's UTC date lies 18 to 42 hours ahead, so it falls
        // within two days. The same time five days on lies 114 to 138 hours ahead, so it falls
        // outside.
        var soon = await Propose(tenant, 1);
        var later = await Propose(tenant, 5);

        var listed = await Get(await fixture.SignIn(NewEmail(), admin: true), "api/Reservation/GetLastProposedReservations");
        // The listing embeds the tenant, whose email must be the proposer's.
        Assert.Equal(email, listed.Single(r => r.GetProperty("id").GetGuid() == soon).GetProperty("tenant").GetProperty("email").GetString());
        Assert.DoesNotContain(listed, r => r.GetProperty("id").GetGuid() == later);
    }

    [Fact]
    public async Task C10_LastTransactions_HoldTheNewOne()
    {
        var id = await Propose(await fixture.SignIn(NewEmail()), 3);

        Assert.Contains(await Get(await fixture.SignIn(NewEmail(), admin: true), "api/Transaction/GetLastTransactions"), t => t.GetProperty("reservationId").GetGuid() == id);
    }

    [Fact]
    public async Task C11_Hubs_NotifyOnPropose()
    {
        // TrySetResult keeps the first message from each hub and ignores any later ones.
        var reservations = new TaskCompletionSource<string>();
        var balances = new TaskCompletionSource<string>();
        // Both hubs connect before the proposal, so its broadcasts reach them.
        await using var reservationHub = await fixture.Hub("/reservationHub");
        await using var balanceHub = await fixture.Hub("/balanceHub");
        reservationHub.On<string>("ReceiveNotification", m => reservations.TrySetResult(m));
        balanceHub.On<string>("ReceiveNotification", m => balances.TrySetResult(m));

        await Propose(await fixture.SignIn(NewEmail()), 3);
        // WaitAsync caps each wait at ten seconds, so a notification that never arrives fails the
        // test instead of hanging it.
        Assert.Equal("Changes in Reservations!", await reservations.Task.WaitAsync(TimeSpan.FromSeconds(10)));
        Assert.Equal("Changes in Balances!", await balances.Task.WaitAsync(TimeSpan.FromSeconds(10)));
    }
}
