/*
 * REST factory contract for SessionLicenseAI, adding nothing beyond the generic one.
 */
namespace BraraTro.Classes
{
    public interface ISessionLicenseAIs : Interfaces.IGenericRestFactory<SessionLicenseAI>
    {
    }
}
