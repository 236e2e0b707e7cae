/*
 * Names data exchange actions: None is 0, create or update is 1, load is 2.
 */
namespace RevitConnector.Enum;

internal enum DataExchangeAction
{
    None = 0,
    CreateUpdateExchange = 1,
    LoadExchange = 2,
}
