using AppKit;
using Foundation;
using GuiMac.GUI_Classes.Model;
using GuiMac.Utils;
using GuiMac.Utils.CollectionViewUtils;
using Shared;

namespace GuiMac.GUI_Classes;

[Register("ProfileViewController")]
public class ProfileViewController : NSViewController
{
    private const int ViewMaxHeight = 500;
    /// <summary>
    /// Contains buttons containing the header
    /// I.e. if this list contains x buttons then the first x lines in the menu contains these
    /// </summary>
    private List<Button> _topButtonList;
    private List<Button> _profilesButtonList;
    private ToolbarButtonType _buttonType;
    private Layout _layout;
    private int _buttonSizeHeightMaxSubView;
    private int _buttonSizeHeightMinSubView;
    private int _elementWidth;
    private int _elementHeight;

    public ProfileViewController(ObjCRuntime.NativeHandle handle) : base(handle)
    {
    }

    /// <summary>
    /// Profile dialog
    /// </summary>
    /// <param name="topButtonList">The list of buttons has a sub menu but is rendered as a button 
    /// There are buttons that has a sub menu but are rendered as a button
    /// I.e. if this list contains x buttons then the first x lines in the menu contains these
    /// Clicking these buttons opens a dropdown with their list of options</param>
    /// <param name="profilesButtonList">List of buttons that has NO sub menu rendered by this class.</param>
    /// <param name="buttonType"></param>
    /// <param name="colorBack"></param>
    /// <param name="largestWidth"></param>
    public void Init(List<Button> topButtonList, List<Button> profilesButtonList,
        ToolbarButtonType buttonType, NSColor colorBack, Layout layout, int largestWidth, int buttonSizeHeightMaxSubView,
        int buttonSizeHeightMinSubView)
    {
        _topButtonList = topButtonList;
        _profilesButtonList = profilesButtonList;
        _buttonType = buttonType;
        _layout = layout;
        _elementWidth = largestWidth + 65; //65 is the width of the scrollbar
        _elementHeight = ViewUtils.DefaultButtonSize;
        _buttonSizeHeightMaxSubView = buttonSizeHeightMaxSubView;
        _buttonSizeHeightMinSubView = buttonSizeHeightMinSubView;

        var wantedWidth = _elementWidth + _layout.ViewPadRight;
        var wantedHeightCombinedLists = _elementHeight * _topButtonList.Count + _layout.ViewPadTop + _layout.ViewPadBottom;
        var wantedHeightProfileList = _elementHeight * _profilesButtonList.Count + _layout.ViewPadTop + _layout.ViewPadBottom;
        var wantedContainerHeight = Math.Min(wantedHeightCombinedLists + wantedHeightProfileList, ViewMaxHeight);

        var desiredSubViewTopHeight = Math.Min(250, _elementHeight * _topButtonList.Count);
        var desiredSubViewBottomHeight = Math.Max(0, wantedContainerHeight - desiredSubViewTopHeight);

        var scrollViewTop = new NSScrollView
        {
            TranslatesAutoresizingMaskIntoConstraints = false
        };
        var scrollViewBottom = new NSScrollView
        {
            TranslatesAutoresizingMaskIntoConstraints = false
        };

        scrollViewTop.DrawsBackground = false;
        scrollViewBottom.DrawsBackground = false;

        var parentView = View;
        parentView.AddSubview(scrollViewTop);
        parentView.AddSubview(scrollViewBottom);

        NSLayoutConstraint.ActivateConstraints(new[]
        {
            scrollViewTop.LeadingAnchor.ConstraintEqualTo(parentView.LeadingAnchor),
            scrollViewTop.TopAnchor.ConstraintEqualTo(parentView.TopAnchor, _layout.ViewPadTop),
            scrollViewTop.WidthAnchor.ConstraintEqualTo(wantedWidth),
            scrollViewTop.HeightAnchor.ConstraintEqualTo(desiredSubViewTopHeight),
            scrollViewBottom.LeadingAnchor.ConstraintEqualTo(parentView.LeadingAnchor),
            scrollViewBottom.TopAnchor.ConstraintEqualTo(scrollViewTop.BottomAnchor, _layout.ViewPadBottom),
            scrollViewBottom.WidthAnchor.ConstraintEqualTo(wantedWidth),
            scrollViewBottom.HeightAnchor.ConstraintEqualTo(desiredSubViewBottomHeight),
        });

        var profileTopCollectionView = CollectionViewUtils.BuildCollectionView(scrollViewTop, 0f);
        var profileBottomCollectionView = CollectionViewUtils.BuildCollectionView(scrollViewBottom, 0f);

        CollectionViewUtils.SetBackgroundColor(profileTopCollectionView, colorBack);
        CollectionViewUtils.SetBackgroundColor(profileBottomCollectionView, colorBack);

        View.TranslatesAutoresizingMaskIntoConstraints = false;
        View.LayoutSubtreeIfNeeded();
        nfloat wantedWidth2 = wantedWidth;
        nfloat wantedHeightCombintedLists = wantedContainerHeight;
        PreferredContentSize = new CoreGraphics.CGSize(wantedWidth2, wantedHeightCombintedLists);

        //Set the size
        NSLayoutConstraint.ActivateConstraints(new[]
        {
            View.WidthAnchor.ConstraintEqualTo(wantedWidth2),
            View.HeightAnchor.ConstraintEqualTo(wantedHeightCombintedLists)
        });

        var topDataSource = CreateViewModels(topButtonList);
        var bottomDataSource = CreateViewModels(profilesButtonList);
        profileTopCollectionView.DataSource =
            new ViewCollectionViewDataSource<ProfileButtonViewModel, ProfileButtonViewItem>(topDataSource,
                CreateProfileView);

        profileBottomCollectionView.DataSource =
            new ViewCollectionViewDataSource<ProfileButtonViewModel, ProfileButtonViewItem>(bottomDataSource,
                CreateProfileView);
        profileTopCollectionView.Delegate = new StandardCollectionViewDelegate(_elementHeight, 0f);
        profileBottomCollectionView.Delegate = new StandardCollectionViewDelegate(_elementHeight, 0f);
        parentView.LayoutSubtreeIfNeeded();

        profileTopCollectionView.ReloadData();
        profileBottomCollectionView.ReloadData();
    }

    private List<ProfileButtonViewModel> CreateViewModels(List<Button> buttons)
    {
        var profileDataSource = new List<ProfileButtonViewModel>();
        foreach (var button in buttons)
        {
            button.Alignment = NSTextAlignment.Left;
            button.ImagePosition = NSCellImagePosition.ImageLeading;
            if (_buttonType == ToolbarButtonType.Submenu)
            {
                // Set width to matching width of container and max height of all elements to have equal size buttons
                button.SetSizes(_layout.IconSizeWidthMin, _buttonSizeHeightMaxSubView, false);
            }
            else
            {
                button.SetSizes(_elementHeight, _buttonSizeHeightMinSubView, false);
            }

            profileDataSource.Add(new ProfileButtonViewModel(button));
        }

        return profileDataSource;
    }

    private ProfileButtonViewItem CreateProfileView(ProfileButtonViewModel profileButtonViewModel)
    {
        return new ProfileButtonViewItem(profileButtonViewModel);
    }

    private void ReleaseDesignerOutlets()
    {
    }
}
