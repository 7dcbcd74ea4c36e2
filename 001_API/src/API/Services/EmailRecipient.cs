/*
 * An email recipient, holding only the address to send to.
 */
namespace API.Services;
public record EmailRecipient(string Address);
