/*
 * Results a failures preprocessor returns, numbered 0 to 3.
 */
namespace RevitConnector.RevitAPI.Enums;

public enum RevitFailureProcessingResult
{
    Continue = 0,
    ProceedWithCommit = 1,
    ProceedWithRollBack = 2,
    WaitForUserInput = 3
}
