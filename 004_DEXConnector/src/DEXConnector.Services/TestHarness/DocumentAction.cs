/*
 * Names three document actions, Open, Close and New, implicitly numbered 0 to 2.
 */
namespace BaseRevitConnector.TestHarness;
public enum DocumentAction
{
    Open,
    Close,
    New
}
