/*
 * A terms category with its id, for display.
 */
namespace Shared.ViewModels
{
    public class TermsCategoryViewModel
    {
        public int Id { get; set; }
        public string Category { get; set; }
    }
}
