/*
 * Row view for one language package in the download list, loaded from its nib and driven by
 * VoiceDownloadViewController. The controller creates each row, binds it with InitViewModel and
 * then sizes it. The download button, and clicks on the status label or progress bar, call back
 * into the controller to start or cancel a download. The controller then steps the row through
 * download started, progress, download finished, install started and install finished. The row
 * holds status text, tooltips and a progress bar that is determinate while downloading and
 * indeterminate while installing.
 */
using AppKit;
using CoreGraphics;
using Foundation;
using GuiMac.VoiceDownload.Model;
using PackageManagerMac;
using System;
using System.Threading;

namespace GuiMac;

[Register ("VoiceDownloadItem")]
public class VoiceDownloadItem : NSView {
    /// <summary>
    /// Public so the controller can put in a freshly loaded view model after a download ends.
    /// </summary>
    public PackageViewModel _packageViewModel;
    private VoiceDownloadViewController _parentViewController;
    private int _previous;
    private int _current;
    private CancellationTokenSource _tokenSource;

    public VoiceDownloadItem()
    {
	    Initialize();
    }

    public VoiceDownloadItem(CGRect rect) : base(rect)
    {
	    Initialize();
    }

    /// <summary>
    /// Used when the view is decoded from a nib; this path does not call Initialize, so the row's
    /// own nib content is not loaded here.
    /// </summary>
    [Export ("initWithCoder:")]
    public VoiceDownloadItem (NSCoder coder) : base (coder) 
    { }

    /// <summary>
    /// Must run before SetContainerSize or SetInstallStateText, because both read the view model.
    /// The flag image is looked up using the locale string as its name.
    /// </summary>
    public void InitViewModel(PackageViewModel packageViewModel, VoiceDownloadViewController parentViewController)
    {
	    _packageViewModel                   = packageViewModel;
	    LanguageButton.Image = NSImage.ImageNamed(packageViewModel.Locale);
	    LanguagePackText.StringValue        = packageViewModel.Title;
	    _parentViewController               = parentViewController;
	    DownloadButton.Hidden               = false;
	    ProgressIndicator.Hidden            = true;
	    SetInstallStateText();
	    SetToolTip(ProcessingState.Idle);
    }

    public void SetContainerSize(double width)
    {
	    // Height comes from the view model, 40 points for PackageViewModel. The caller chooses the
	    // width.
	    CGSize containerSize = new CGSize(width,_packageViewModel.Height);
	    PackageDownloadGrid.SetFrameSize(new CGSize(width,_packageViewModel.Height));
	    base.SetFrameSize(containerSize);
	    container.SetFrameSize(containerSize);
    }

    public void TurnOffDownloadOption(bool turnOff)
    {
	    DownloadButton.Hidden      = turnOff;
	    // The label is disabled in both cases. SetStatusLabel turns it back on the next time a
	    // message is written.
	    StatusLabel.Enabled = false;
    }

    public void StopProcessing(bool didInstallPackage)
    {
	    StopProgressBar();
	    if (didInstallPackage)
	    {
		    SetStatusLabel(Resources.Installed);
	    }
    }

    public void SetToolTip(ProcessingState state)
    {
	    // Tooltips follow what a click will do. While downloading, the label and progress bar
	    // cancel the download, so they carry the cancel hint. While processing or disabled, all
	    // hints are cleared.
	    switch (state)
	    {
		    case ProcessingState.Unknown:
		    case ProcessingState.Idle:
		    case ProcessingState.Cancelled:
			    DownloadButton.ToolTip = Resources.LanguagePackInstallToolTip;
			    StatusLabel.ToolTip = Resources.LanguagePackInstallToolTip;
			    ProgressIndicator.ToolTip = "";
			    break;
		    case ProcessingState.Downloading:
			    DownloadButton.ToolTip = "";
			    StatusLabel.ToolTip = Resources.LanguagePackCancelTooltip;
			    ProgressIndicator.ToolTip = Resources.LanguagePackCancelTooltip;
			    break;
		    case ProcessingState.Processing:
		    case ProcessingState.Disabled:
			    DownloadButton.ToolTip = "";
			    StatusLabel.ToolTip = "";
			    ProgressIndicator.ToolTip = "";
			    break;
	    }
    }
    private void SetStatusLabel(string message)
    {
	    if (!StatusLabel.Enabled)
	    {
		    StatusLabel.Enabled = true;
	    }
	    StatusLabel.StringValue = message;
    }

    public void SetPkgNotInstalledMessage()
    {
	    SetStatusLabel(Resources.CouldNotFindAndInstallPackage);
    }
    public void SetInstallStateText()
    {
	    // Outdated takes priority over installed, so an installed but outdated package shows the
	    // update message.
	    if (_packageViewModel.IsOutdated is true)
	    {
		    SetStatusLabel(Resources.UpdateAvailable);
	    }
	    else if (_packageViewModel.IsInstalled is true)
	    {
		    SetStatusLabel(Resources.Installed);
	    }
	    else
	    {
		    SetStatusLabel(Resources.NotInstalled);
	    }
    }
    
    public void DownLoadLanguagePackStarted()
    {
	    SetStatusLabel(Resources.translateDownloading ?? "");
	    StartProgressBar(false);
    }

    public void DownloadLanguagePackFinished()
    {
	    SetStatusLabel(" " + Resources.SuccessfullDownload);
	    StopProgressBar();
    }

    public void InstallLanguagePackStarted()
    {
	    SetStatusLabel(Resources.InstallStarted ?? "");
	    StartProgressBar(true);
    }

    public void InstallLanguagePackFinished()
    {
	    SetInstallStateText();
	    StopProgressBar();
    }

    public void UpdateProgress(double percent)
    {
	    // Convert.ToInt16 rounds to the nearest whole number, with halves going to even. For
	    // example, 12.3 and 12.4 both give 12, so the second call returns early. Only a change in
	    // whole percent updates the bar and the label.
	    _current = Convert.ToInt16(percent);
	    if (_current == _previous)
	    {
		    return;
	    }
	    _previous = _current;

	    // While installing, the bar is indeterminate, so only the label changes.
	    if (!ProgressIndicator.Indeterminate)
	    {
		    ProgressIndicator.DoubleValue = percent;
	    }
	    
	    SetStatusLabel(string.Format(Resources.DownloadProgress,_current));
    }
    
    private void Initialize()
    {
	    try
	    {
		    // Loading the nib with this view as owner fills the outlet properties. If loading
		    // fails, the exception is only logged and the outlets stay unset.
		    var nib = new NSNib("VoiceDownloadItem", NSBundle.MainBundle);
		    nib.InstantiateNibWithOwner(Self, out _);
		    container.Frame = Bounds;
		    DownloadButton.Activated += DownloadButtonOnActivated;
		    StatusLabel.AddGestureRecognizer(new NSClickGestureRecognizer(CancelClicked));
		    ProgressIndicator.AddGestureRecognizer(new NSClickGestureRecognizer(CancelClicked));
		    AddSubview(container);
	    }
	    catch (Exception e)
	    {
		    AppDelegate.Log.LogDebug(GetType(), "Item not initialized. Possible cause is missing binding from xcode");
		    AppDelegate.Log.LogException(GetType(), "Could not initialize package...", e);
	    }
    }

    /// <summary>
    /// Clicking the status label or progress bar during a download cancels it. In any other state
    /// the click starts a download of this row's package, the same as the download button.
    /// </summary>
    private async void CancelClicked(NSClickGestureRecognizer obj)
    {
	    if (_parentViewController.GetProcessingState() == ProcessingState.Downloading)
	    {
		    _parentViewController.CancelDownload(this);
	    }
	    else
	    {
		    await _parentViewController
			    .BeginDownload(this, _packageViewModel);
	    }
    }

    private async void DownloadButtonOnActivated(object sender, EventArgs e)
    {
	    _tokenSource = new CancellationTokenSource();
	    await _parentViewController.BeginDownload(this,_packageViewModel);
    }

    private void StopProgressBar()
    {
	    ProgressIndicator.Hidden = true;
	    if (ProgressIndicator.Indeterminate)
	    {
		    ProgressIndicator.StopAnimation(this);
	    }
	    _previous = 0;
	    _current = 0;
    }

    /// <summary>
    /// Installing uses an animated indeterminate bar. Downloading uses a 0 to 100 range that
    /// UpdateProgress fills. The counters reset to 0, so an opening progress value of 0 changes
    /// nothing and the first value above 0 is shown.
    /// </summary>
    private void StartProgressBar(bool indeterminate)
    {
	    ProgressIndicator.Hidden = false;
	    DownloadButton.Hidden    = true;
	    ProgressIndicator.Indeterminate  = indeterminate;
	    if (indeterminate)
	    {
		    ProgressIndicator.UsesThreadedAnimation = true;
		    ProgressIndicator.Indeterminate         = true;
		    ProgressIndicator.StartAnimation(this);
	    }
	    else
	    {
		    ProgressIndicator.MinValue = 0;
		    ProgressIndicator.DoubleValue = 0;
		    ProgressIndicator.MaxValue = 100;
	    }
	    
	    _previous = 0;
	    _current = 0;
    }

    /// <summary>
    /// Outlets are filled when Initialize loads the nib with this view as owner.
    /// </summary>
    [Outlet]
    NSView container { get; set; }

    [Outlet]
    NSButton DownloadButton { get; set; }

    [Outlet]
    NSButton LanguageButton { get; set; }

    [Outlet]
    NSTextField LanguagePackText { get; set; }

    [Outlet]
    NSGridView PackageDownloadGrid { get; set; }

    [Outlet]
    NSProgressIndicator ProgressIndicator { get; set; }

    [Outlet]
    NSTextField StatusLabel { get; set; }

    /// <summary>
    /// Disposes each bound outlet and clears it, so later null checks see it as gone.
    /// </summary>
    void ReleaseDesignerOutlets ()
    {
	    if (container != null) {
		    container.Dispose ();
		    container = null;
	    }

	    if (DownloadButton != null) {
		    DownloadButton.Dispose ();
		    DownloadButton = null;
	    }

	    if (LanguageButton != null) {
		    LanguageButton.Dispose ();
		    LanguageButton = null;
	    }

	    if (LanguagePackText != null) {
		    LanguagePackText.Dispose ();
		    LanguagePackText = null;
	    }

	    if (PackageDownloadGrid != null) {
		    PackageDownloadGrid.Dispose ();
		    PackageDownloadGrid = null;
	    }

	    if (StatusLabel != null) {
		    StatusLabel.Dispose ();
		    StatusLabel = null;
	    }

	    if (ProgressIndicator != null) {
		    ProgressIndicator.Dispose ();
		    ProgressIndicator = null;
	    }
    }
}
