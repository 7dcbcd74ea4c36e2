/*
 * Selects the subject EmailService writes. CancelReservation has no arm of its own and takes the
 * default.
 */
namespace API.Services;
public enum EmailTemplate
{
    NewReservation,
    ProposedReservation,
    ApproveReservation,
    DenyReservation,
    CancelReservation
}
