/*
 * Names of the states or modes the user interface can be in.
 */
namespace Shared
{
    public enum GuiState
    {
        Ready,
        ProfileSet,
        ToolbarOnly,
        FullProgram,
        ReaderOnly,
        IntoWords
    }
}
