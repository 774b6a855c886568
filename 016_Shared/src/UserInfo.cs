namespace Shared
{
    /// <summary>
    /// Information about the signed in user (whoami).
    /// </summary>
    public class UserInfo
    {
        public string Uid { get; set; }
        public string SelectedTab { get; set; }
        public string CountryRegionCode { get; set; }
    }
}
