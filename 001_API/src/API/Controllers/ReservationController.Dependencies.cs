using API.Data;
using API.Hubs;
using API.Services;
using AutoMapper;
using Microsoft.AspNetCore.SignalR;

namespace API.Controllers;

public partial class ReservationController(
    ApplicationDbContext dbContext,
    IMapper mapper,
    TenantService tenantService,
    EmailService emailService,
    IHubContext<ReservationHub, INotificationClient> reservationHub,
    IHubContext<BalanceHub, INotificationClient> balanceHub);
