/*
 * One spelling error, given by its start and end positions and its text.
 */
namespace Shared
{
    public interface ISpellingErrorItem
    {
        int Start { get; set; }
        int End { get; set; }
        string Text { get; set; }
    }
}
