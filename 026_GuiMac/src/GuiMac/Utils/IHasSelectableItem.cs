/*
 * Implemented by types that can report whether their item is selected.
 */
namespace GuiMac.Utils
{
    public interface IHasSelectableItem
    {
        bool ItemIsSelected();
    }
}
