/*
 * Kinds of ledger event; the tests read them from JSON as the integers 0 to 2.
 */
namespace API.Models;
public enum TransactionActions
{
    Proposed,
    Declined,
    Cancelled
}
