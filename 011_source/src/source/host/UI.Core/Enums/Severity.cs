using System;

namespace Autodesk.DataExchange.UI.Core.Enums
{
	/// <summary>
	/// Helper methods for the Severity enum.
	/// </summary>
    public static class SeverityUtils
    {
        /// <summary>
        /// Returns true if the string can be parsed into a <see cref="Severity"/> enum value.
        /// </summary>
        public static bool IsValid(string value)
        {
            // Numeric strings also parse, even when no Severity member has that value, so they
            // count as valid too.
            return Enum.TryParse<Severity>(value, out _);
        }
    }
}
