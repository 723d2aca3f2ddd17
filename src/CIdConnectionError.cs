/*
 * A ConnectionError carrying the localized connection-error-with-suggestion message, optionally
 * flagged as caused by an expired timeout.
 */
using Common.Domain.Connection;

using Mobile.LocalizedStrings;

namespace Common.Connection
{
    public class CIdConnectionError : ConnectionError
    {
        public CIdConnectionError() : base(MobileStrings.ConnectionErrorWithSuggestion)
        {
        }

        /// <summary>
        /// The parameterless constructor leaves TimeoutExpired false.
        /// </summary>
        public CIdConnectionError(bool timeoutExpired) : this()
        {
            TimeoutExpired = timeoutExpired;
        }

        public bool TimeoutExpired { get; }
    }
}
