/*
 * REST factory for AccessIdentifier, adding a logout by session id.
 */
using System;
using System.Threading.Tasks;

namespace BraraTro.Classes
{
    public interface IUsers : Interfaces.IGenericRestFactory<AccessIdentifier>
    {
        Task<string> LogoutAsync(Guid sessionUid);
    }
}
