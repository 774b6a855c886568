/*
 * Settings page that lists the available language packages and downloads and installs one at a
 * time. Each time it appears, it reloads the package list from the package manager and rebuilds
 * the collection view, with AddDownLoadItem creating one VoiceDownloadItem per package. A row's
 * request goes to BeginDownload. That method disables every row, downloads with progress and a
 * cancellation token, installs the package, then reloads the list and re-enables the rows.
 * CancelDownload and IsClosed share _processingState and the token source with BeginDownload. In
 * window mode the page also shows a Done button and a highlighted instruction.
 */
using AppKit;
using Foundation;
using GuiMac.SettingsMenu;
using GuiMac.Utils.CollectionViewUtils;
using GuiMac.VoiceDownload.Model;
using ObjCRuntime;
using PackageManagerMac;
using Shared;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using GuiMac.Utils;

namespace GuiMac;

[Register ("VoiceDownloadViewController")]
public class VoiceDownloadViewController : ChildViewController<SettingsMenuViewController>
{
	/// <summary>
	/// Returns the same list instance that LoadLanguageVoiceConfigs clears and refills and that the
	/// collection view's data source reads.
	/// </summary>
	public List<PackageViewModel> Packages
	{
		get
		{
			return _packages;
		}
	}
	private readonly List<PackageViewModel> _packages = new List<PackageViewModel>();
	private readonly List<VoiceDownloadItem> _downloadItems = new List<VoiceDownloadItem>();
    private PackageManager _packageManager;
    private ProcessingState _processingState;
    private CancellationTokenSource _cancellationTokenSource;
    /// <summary>
    /// The row whose download is running. CancelDownload ignores requests from any other row.
    /// </summary>
    private VoiceDownloadItem _downloadingItem;
	/// <summary>
	/// Set after an install from the package's CheckInstallState result. IsClosed then informs the
	/// user and restarts the app.
	/// </summary>
	private bool _isDirty;
    private readonly NSColor _orange = Utility.ColorFromHex("ED9702");
    private bool _windowMode;

    public VoiceDownloadViewController (NativeHandle handle) : base (handle)
	{
	}

    public override void ViewDidLoad()
    {
	    base.ViewDidLoad();
	    CaptionLabel.ReadTextEvent += ReadTextEventHandler;
	    View.NeedsLayout = true;
	    View.DisplayIfNeeded();
	    View.WantsLayer = true;
	    VoicesScrollView.ScrollsDynamically    = true;
	    VoicesScrollView.AutohidesScrollers	   = true;
	    VoicesScrollView.HasVerticalScroller   = true;
	    VoicesScrollView.HasHorizontalScroller = false;
	    if (VoicesScrollView.DocumentView != null)
	    {
		    VoicesScrollView.DocumentView.TranslatesAutoresizingMaskIntoConstraints = true;
	    }
    }


    public override async void ViewWillAppear()
    {
	    base.ViewWillAppear();
	    // Packages must be loaded before the collection view is built, because its data source
	    // reads _packages.
	    await LoadLanguageVoiceConfigs();
	    BuildScrollView();
	    RetranslateGui();
	    
    }

    public override void ViewDidAppear()
    {
	    base.ViewDidAppear();
	    // Registers this controller with the settings window's delegate, but only when the window
	    // uses that delegate type.
	    if (View.Window.Delegate is SettingsMenuWindowDelegate settingsMenuWindowDelegate)
	    {
		    settingsMenuWindowDelegate.VoiceDownloadViewController = this;
	    }
    }

    private void RetranslateGui() 
	{
        CaptionLabel.StringValue = Resources.LanguagePackageSettingsCaption;
        // The Done title and the instruction text are only filled after SetWindowMode has set
        // _windowMode.
        if (_windowMode)
        {
            DoneButton.Title = Resources.translateDone;

            // Create the full sentence and apply text formatting
            string plainPartOfTitle = Resources.translateBeforeProceeding + " ";
            string coloredPartOfTitle = Resources.appendPleaseInstallPackage;
            string combinedTitle = plainPartOfTitle + coloredPartOfTitle;
            var symbolSize = InfoLabel.Font?.PointSize ?? NSFont.SystemFontSize;
            var plainStringFormatting = new NSStringAttributes() { Font = NSFont.SystemFontOfSize(symbolSize) };
            var coloredHighlightFormatting = new NSStringAttributes()
            {
                Font = NSFont.BoldSystemFontOfSize(symbolSize),
                UnderlineStyle = 1,
                UnderlineColor = _orange
            };

            NSMutableAttributedString attributedString = new NSMutableAttributedString(combinedTitle, plainStringFormatting.Dictionary);
            
            // Add the coloring effects
            if (coloredPartOfTitle.Length > 0)
            {
	            // The range starts where the plain part ends. For example, with a 12-character
	            // plain part and a 20-character highlighted part, the bold, orange-underlined
	            // range is (12, 20).
	            var titleColorRange = new NSRange(plainPartOfTitle.Length, coloredPartOfTitle.Length);
	            attributedString.AddAttributes(coloredHighlightFormatting, titleColorRange);
            }
            InfoLabel.AttributedStringValue = attributedString;
        }
    }

	private IPackageManager GetPackageManager()
    {
        return AppDelegate.GetAppDelegate().PackageManager;
    }

	public async Task LoadLanguageVoiceConfigs()
    {
	    AppDelegate.Log.LogDebug(GetType(),"Loading packages");
	    _packages.Clear();
	    List<LanguagePackageInfo> languagePacks = new();
	    try
	    {
		    // A thrown error is only logged. languagePacks then keeps its empty list, so the
		    // method takes the no-packages branch and leaves _packages empty.
		    languagePacks = await GetPackageManager().GetPackages(PlatForm.MacOs, true);
	    }
	    catch (Exception e)
	    {
		    AppDelegate.Log.LogException(GetType(),"Uncaught error when loading packages",e);
	    }
	    if (languagePacks?.Count > 0)
	    {
		    foreach (var languagePack in languagePacks) 
		    {
			    _packages.Add(new PackageViewModel(languagePack));
		    }
	    }
	    else
	    {
		    AppDelegate.Log.LogDebug(GetType(),"No language packs found");
		    return;
	    }
		AppDelegate.Log.LogDebug(GetType(),$"Number of config items:{_packages?.Count}");
	}

    public ProcessingState GetProcessingState()
	{
	    return _processingState;
	}

    public async Task BeginDownload(VoiceDownloadItem item, PackageViewModel packageViewModel)
    {
        _processingState = ProcessingState.Downloading;
        _cancellationTokenSource = new CancellationTokenSource();
        _downloadingItem = item;
        bool didInstallPackage = false;
        try
        {
            // Every row loses its download button and tooltips while one package is handled, so
            // only one download runs at a time.
            _downloadItems.ForEach(t =>
            {
                t.TurnOffDownloadOption(true);
                t.SetToolTip(ProcessingState.Disabled);
            });
            item.DownLoadLanguagePackStarted();
            item.SetToolTip(_processingState);
            await GetPackageManager().DownLoadPackage(packageViewModel.InstallInfo,item.UpdateProgress,_cancellationTokenSource.Token);
            // CancelDownload sets the state to Cancelled. If the download then returns without
            // throwing, installation is skipped and only the finally block runs.
            if ( _processingState != ProcessingState.Downloading)
            {
	            return;
            }
            item.DownloadLanguagePackFinished();
            _processingState = ProcessingState.Processing;
            item.SetToolTip(_processingState);

            if (View?.Window == null)
            {
                return;
            }
            // During installation the window drops to normal level and goes behind other windows.
            // The finally block raises it back to modal-panel level.
            View.Window.Level = NSWindowLevel.Normal;
            View.Window.OrderBack(this);
            View.Window.WindowController?.ShowWindow(this);
            item.InstallLanguagePackStarted();
            var result = await GetPackageManager().InstallPackage(packageViewModel.InstallInfo);
            item.InstallLanguagePackFinished();
            // Only ErrorTypes.Ok counts as installed. PkgNotInstalled also shows a could-not-find
            // message on the row.
            didInstallPackage = result == ErrorTypes.Ok;
            if (result == ErrorTypes.PkgNotInstalled)
            {
				item.SetPkgNotInstalledMessage();
            }
            // we have started an update. If window is closed, program will restart.
            _isDirty = packageViewModel.InstallInfo.CheckInstallState();
        }
        catch (OperationCanceledException)
        {
            AppDelegate.Log.LogWarning(GetType(),"Package installation cancelled");
            item.SetInstallStateText();
        }
        catch (Exception e)
        {
            AppDelegate.Log.LogException(GetType(),"Something went wrong installing/downloading packages",e);
        }
        finally
        {
            // Runs on success, cancellation, error and early return alike. It resets the state,
            // re-enables every row, reloads the package list and brings the window back to the
            // front.
            _processingState = ProcessingState.Idle;
            _downloadItems.ForEach(t =>
            {
                t.TurnOffDownloadOption(false);
                t.SetToolTip(_processingState);
            });
            
            item.StopProcessing(didInstallPackage);
            await LoadLanguageVoiceConfigs();
            // Reloading creates new view model objects. The row is rebound to the new model whose
            // PackageTitle matches, so its status text reflects the fresh install state.
            foreach (var packageViewModelIterator in _packages)
            {
	            if (packageViewModelIterator.PackageTitle == item._packageViewModel.PackageTitle)
	            {
		            item._packageViewModel = packageViewModelIterator;    
	            }
            }
            item.SetInstallStateText();
            if (View?.Window != null)
            {
                View.Window.MakeKeyAndOrderFront(this);
                View.Window.OrderFrontRegardless();
                View.Window.Level = NSWindowLevel.ModalPanel;
                View.Window.WindowController?.ShowWindow(this);
            }
        }
    }

    public async Task IsClosed()
    {
	    if (_isDirty)
	    {
		    NSAlert alert = new NSAlert();
		    alert.AlertStyle = NSAlertStyle.Informational;
		    alert.InformativeText = Resources.LanguagePackWarningOnClose;
		    alert.MessageText = Resources.OBS;
		    alert.Window.Title = Resources.CdOrdLabel;
		    alert.RunModal();
		    await AppDelegate.RestartAsync();
	    }
	    // Also runs after the restart prompt and cancels any download still in progress. A null
	    // item always passes the row check in CancelDownload.
	    CancelDownload(null);
    }

    public void CancelDownload(VoiceDownloadItem item)
    {
	    // A null item always proceeds; a row other than the downloading one is ignored.
	    if(item != null && item != _downloadingItem)
	    {
		    return;
	    }
	    
	    try
	    {
		    _processingState = ProcessingState.Cancelled;
		    _downloadItems.ForEach(t => t.SetToolTip(_processingState));
		    // The token source is null until the first download begins, so this is skipped before
		    // then.
		    _cancellationTokenSource?.Cancel();
	    }
	    catch (Exception ex)
	    {
		    AppDelegate.Log.LogException(GetType(),"Cancellation exception",ex);
	    }
    }

    void BuildScrollView()
    {
	    AppDelegate.Log.LogDebug(GetType(),$"Adding packages {_packages.Count}");
	    // Cleared first because the data source's factory adds each row it creates to this list.
	    _downloadItems.Clear();
	    var collectionView = CollectionViewUtils.BuildCollectionView(VoicesScrollView, 10);
	    collectionView.DataSource = new ViewCollectionViewDataSource<PackageViewModel, VoiceDownloadItem>(_packages, AddDownLoadItem);
	    collectionView.Delegate = new StandardCollectionViewDelegate(40f, 5f);
	    collectionView.ReloadData();
    }

    VoiceDownloadItem AddDownLoadItem(PackageViewModel packageViewModel)
	
    {
	    var downloadItem = new VoiceDownloadItem();
	    _downloadItems.Add(downloadItem);
	    downloadItem.InitViewModel(packageViewModel,this);
	    downloadItem.TranslatesAutoresizingMaskIntoConstraints = true;
	    // InitViewModel must come before SetContainerSize, which reads the row height from the
	    // view model.
	    downloadItem.SetContainerSize(packageViewModel.Width);
	    return downloadItem;
    }

    private void ReadTextEventHandler(object sender, string e)
    {
	    // Forwards the caption's read-text request to the parent settings controller, if one is
	    // set.
	    Parent?.ReadTextEventHandler(this, e);
    }

    private void DoneButton_Activated(object sender, EventArgs e)
	{
	    // Close the window, this will raise the window delegate's WillClose method
	    View.Window.Close();
	}

        public void SetWindowMode()
        {
	        _windowMode = true;
            // The Done button only closes the window once this handler is attached here.
            DoneButton.Activated += DoneButton_Activated;
            InfoImageView.Image = ImageUtils.ImageTintedWithColor(InfoImageView.Image, _orange, 1f);
        }

    public bool CheckForInstalledPackage()
    {
	    //check if at least one package is installed
	    List<PackageViewModel> packageViewModels = Packages;
	    // An empty or missing list counts as installed, so having no packages does not block
	    // closing.
	    if (packageViewModels is null || packageViewModels.Count == 0)
	    {
		    return true;
	    }
	    foreach (var packageViewModel in packageViewModels)
	    {
		    if (packageViewModel.IsInstalled is true)
		    {
			    return true;
		    }
	    }

	    return false;
    }

    [Outlet]
    TrackableTextField CaptionLabel { get; set; }

    [Outlet]
    NSButton DoneButton { get; set; }

    [Outlet]
    NSImageView InfoImageView { get; set; }

    [Outlet]
    NSTextField InfoLabel { get; set; }

    [Outlet]
    NSScrollView VoicesScrollView { get; set; }

    void ReleaseDesignerOutlets ()
	{
		if (CaptionLabel != null) {
			CaptionLabel.Dispose ();
			CaptionLabel = null;
		}

		if (VoicesScrollView != null) {
			VoicesScrollView.Dispose ();
			VoicesScrollView = null;
		}

		if (InfoLabel != null) {
			InfoLabel.Dispose ();
			InfoLabel = null;
		}

		if (InfoImageView != null) {
			InfoImageView.Dispose ();
			InfoImageView = null;
		}

		if (DoneButton != null) {
			DoneButton.Dispose ();
			DoneButton = null;
		}
	}
}
