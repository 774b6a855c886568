/*
 * Fills an about window from the application info, an optional licence key and an optional user
 * locale, then lets the user open the support or EULA link or close the window with Escape. The
 * licence label shows the expiry date in red when the licence reports it expires soon, in black
 * otherwise, and stays hidden without a key. Button texts and the native-language caption are read
 * from resources on every activation, while the values set in the constructor are fixed when the
 * window is created.
 */
namespace GuiWInFrame;

using Shared; 
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

/// <summary>
/// Interaction logic for AboutBox.xaml
/// </summary>
public partial class AboutBox : Window
{
    #region C'tors and Dtors (1)

    public AboutBox(IntoWordsAppInfo appInfo, string licenseKey, string userLocale)
    {
        InitializeComponent();  
        TitleLabel.Content = appInfo.Name;
        VersionLabel.Content = appInfo.Version;
        BuildNumberLabel.Content = appInfo.BuildNumber;
        CopyrightLabel.Content = appInfo.CopyRight;
        LicenseInfoLabel.Content = string.Empty;
        // Whitespace-only keys count as missing, so no licence object is built for them.
        LicenseInfoLabel.Visibility = string.IsNullOrWhiteSpace(licenseKey) ? Visibility.Hidden : Visibility.Visible;
        if (!string.IsNullOrWhiteSpace(licenseKey))
        {
            MVLicense.MVLicenseInfo info = new MVLicense.MVLicenseInfo(licenseKey);
            LicenseInfoLabel.Content = Properties.Resource.LicenseExpire + " " + info.ExpirationDate().ToShortDateString();
            LicenseInfoLabel.Foreground = info.ExpireSoon() ? new SolidColorBrush(Color.FromRgb(255, 0, 0)) : new SolidColorBrush(Color.FromRgb(0, 0, 0));
        }
        // Both labels share one visibility, so the caption never shows without a value.
        NativeLanguageLabel.Visibility = NativeLanguageValueLabel.Visibility = string.IsNullOrWhiteSpace(userLocale) ? Visibility.Hidden : Visibility.Visible;
        NativeLanguageValueLabel.Content = userLocale;

        KeyDown += AboutBox_KeyDown;
    }

    #endregion C'tors and Dtors 
    #region Methods (6) 

    // Protected Methods (1) 

    protected override void OnActivated(EventArgs e)
    {
        base.OnActivated(e);
        RetranslateGui();
    }


    // Private Methods (5) 

    private void RetranslateGui()
    {
        SupportButton.Content = GuiWInFrame.Properties.Resource.Support;
        EulaButton.Content = GuiWInFrame.Properties.Resource.Eula;
        NativeLanguageLabel.Content = GuiWInFrame.Properties.Resource.NativeLanguage;
    }


    private void EulaButton_Click(object sender, RoutedEventArgs e)
    {
        // On .NET Framework, Process.Start with a single string uses the shell, so the resource
        // URL opens in the default handler.
        Process.Start(GuiWInFrame.Properties.Resource.EulaUrl);
    }

    private void SupportButton_Click(object sender, RoutedEventArgs e)
    {
        Process.Start(GuiWInFrame.Properties.Resource.SupportUrlLabel);
    }


    private void AboutBox_KeyDown(object sender, KeyEventArgs e)
    {
        if (e.Key == Key.Escape)
        {
            this.Close();
        }
    }

    #endregion Methods 
}
