/*
 * A terms subject with its id and its category.
 */
namespace Shared.ViewModels
{
    public class TermsSubjectViewModel
    {
        public int Id { get; set; }
        public string Subject { get; set; }
        public string Category { get; set; }
    }
}
