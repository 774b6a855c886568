/*
 * Result codes for calls to services and components. An alias has the same value as the member it
 * is set to, so code can't tell the two apart. A switch may list only one name for each value, and
 * ToString of a shared value may return any of its names.
 */
namespace Shared
{
    /// <summary>
    /// Result of a call to a service or a component.
    /// Spellings that mean the same result share one value.
    /// </summary>
    public enum ErrorTypes
    {
        None,
        Ok = None,
        NoError = None,
        NoErrors = None,
        SessionNotSet,
        NoSessionIdError = SessionNotSet,
        MissingSessionId = SessionNotSet,
        EmptySessionID = SessionNotSet,
        SessionError = SessionNotSet,
        /// <summary>
        /// The seven aliases below share this value, which is separate from SessionNotSet and its
        /// four aliases.
        /// </summary>
        SessionDoesNotExists,
        SessionDoesNotExist = SessionDoesNotExists,
        SessionNotExists = SessionDoesNotExists,
        SessionIdError = SessionDoesNotExists,
        SessionExpired = SessionDoesNotExists,
        NoSession = SessionDoesNotExists,
        InvalidSessionID = SessionDoesNotExists,
        ClientTokenInvalid = SessionDoesNotExists,
        Application,
        CallFailed,
        ConsumerError,
        Error,
        Exception,
        FileAccessError,
        FileNotFound,
        InvalidImageFormat,
        NoLicenseAvailable,
        PkgNotInstalled,
        ServiceForbidden,
        TechnicalError,
        ThisHashIsNOK,
        UnexpectedErrorOccurred,
        UnhandledError
    }
}
