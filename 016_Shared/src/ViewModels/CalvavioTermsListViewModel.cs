namespace Shared.ViewModels
{
    /// <summary>
    /// A terms list as shown in the terms lists settings.
    /// </summary>
    public abstract class CalvavioTermsListViewModel : BaseTermsListViewModel
    {
    }
}
