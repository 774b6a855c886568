/*
 * REST factory contract for Class, adding nothing to the generic one.
 */
namespace BraraTro.Classes
{
    public interface IClasses : Interfaces.IGenericRestFactory<Class>
    {
    }
}
