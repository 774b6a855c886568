/*
 * REST factory contract for Role, adding nothing to the generic one.
 */
namespace BraraTro.Classes
{
    public interface IRoles : Interfaces.IGenericRestFactory<Role>
    {
    }
}
