/*
 * Transaction states, one of which IRevitTransaction.Commit returns.
 */
namespace RevitConnector.RevitAPI.Enums;

public enum RevitTransactionStatus
{
    Uninitialized = 0,
    Started = 1,
    Committed = 2,
    RolledBack = 3,
    Pending = 4,
    Error = 5
}
