/*
 * Names of messages for the user interface: errors in loading or picking a profile, and warnings,
 * mostly about voices that are not available.
 */
namespace Shared
{
    public enum GuiMessageName
    {
        ErrorLoadingProfile,
        NotAbleToPickSelectedProfile,
        WarningAdobeInvalidStrategy,
        WarningSelectedVoiceNotAvailable,
        WarningSelectedVoiceNotAvailablePremium,
        WarningVoiceNotAvailableForLanguage
    }
}
