namespace Shared.ViewModels
{
    /// <summary>
    /// A terms list of the system (topic dictionary).
    /// </summary>
    public class TermsListViewModel : CalvavioTermsListViewModel
    {
    }
}
