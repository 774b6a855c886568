namespace Shared.ViewModels
{
    /// <summary>
    /// A terms list of the user (my terms).
    /// </summary>
    public class MyTermsListViewModel : CalvavioTermsListViewModel
    {
        public bool IsAddButton { get; set; }
        public bool IsNormalTermsListButton { get; set; }
        public int MaxWords { get; set; }
    }
}
