/*
 * Drives the header row of one subject in the terms menu: a checkbox, a subject icon, the subject
 * name and an expand control. The checkbox passes selection down to the subject's content, and
 * Item.ModelSelectedChanged brings the derived state back so the box reflects that content.
 * Expansion is toggled by clicking a transparent overlay; the click flips Item.Expanded, swaps the
 * expand image and raises ExpandEvent. Item must be set before the view loads, because ViewDidLoad
 * subscribes to it.
 */
using System;
using AppKit;
using Foundation;
using GuiMac.SettingsDialog.Terms.Model;
using GuiMac.Utils;
using ObjCRuntime;

namespace GuiMac.SettingsDialog.Terms
{
    [Register("TermsMenuSubjectItemViewController")]
    public class TermsMenuSubjectItemViewController : BaseTermsMenuItemViewController
    {
        /// <summary>
        /// Raised after each expand toggle, with this controller as sender and null arguments.
        /// </summary>
        public event EventHandler ExpandEvent;
        public SubjectItem Item { get; set; }
        public TermsMenuSubjectItemViewController(NativeHandle handle) : base(handle)
        {
        }

        [Outlet] private NSButton CheckBox { get; set; }
        [Outlet] private NSButton ExpandButton { get; set; }
        [Outlet] private NSImageView ImageView { get; set; }
        [Outlet] private TrackableTextField Label { get; set; }
        /// <summary>
        /// Transparent view that takes the clicks which toggle expansion. ExpandButton has no
        /// Activated handler and only displays the current state.
        /// </summary>
        [Outlet] private NSView OverlayView { get; set; }

        public override void ViewDidLoad()
        {
            base.ViewDidLoad();

            CheckBox.Activated += CheckBox_Activated;
            Label.ReadTextEvent += HandleReadTextEvent;
            // Any selection change reported by the subject's model re-derives the checkbox state.
            Item.ModelSelectedChanged += DetermineSelectedState;

            // The overlay is made visible and layer-backed with a clear background, so it catches
            // clicks without hiding the controls beneath it.
            OverlayView.Hidden = false;
            OverlayView.WantsLayer = true;
            OverlayView.Layer.BackgroundColor = NSColor.Clear.CGColor;
            OverlayView.AddGestureRecognizer(new NSClickGestureRecognizer(ExpandButton_Activated));
        }

        public override void ViewWillAppear()
        {
            base.ViewWillAppear();

            // All four steps read from Item, so each appearance shows the latest model.
            DetermineSelectedState(this, null);
            SetExpandedImage();
            SetSubjectIcon();
            RetranslateGui();
        }

        private void RetranslateGui()
        {
            Label.StringValue = Item.SubjectViewModel.Subject;
        }

        private void SetExpandedImage()
        {
            // ExpandButton can be null, for example once the outlets have been released; the image
            // update is then skipped.
            if (ExpandButton != null)
            {
                ViewUtils.SetExpandedImage(ExpandButton, Item.Expanded);
            }
        }

        private void SetSubjectIcon()
        {
            // Maps the subject id to an asset name, with -1 selecting my_terms. Several ids share
            // one image; for example, 14 and 22 both give subject_building. Ids missing from the
            // table, such as 11 or 18, fall to null.
            var image = Item.SubjectViewModel.Id switch
            {
                -1 => NSImage.ImageNamed("my_terms"),
                1 => NSImage.ImageNamed("subject_biology"),
                2 => NSImage.ImageNamed("subject_danish"),
                3 => NSImage.ImageNamed("subject_physics"),
                4 => NSImage.ImageNamed("subject_history"),
                5 => NSImage.ImageNamed("subject_religion"),
                6 => NSImage.ImageNamed("subject_social_studies"),
                7 => NSImage.ImageNamed("subject_sport"),
                8 => NSImage.ImageNamed("subject_natural_science"),
                9 => NSImage.ImageNamed("subject_math"),
                10 => NSImage.ImageNamed("subject_geography"),
                12 => NSImage.ImageNamed("subject_business_economics"),
                13 => NSImage.ImageNamed("subject_psychology"),
                14 => NSImage.ImageNamed("subject_building"),
                15 => NSImage.ImageNamed("subject_auto_mechanic"),
                16 => NSImage.ImageNamed("subject_electronics"),
                17 => NSImage.ImageNamed("subject_hairdresser"),
                19 => NSImage.ImageNamed("subject_nutritionist"),
                20 => NSImage.ImageNamed("subject_agriculture"),
                21 => NSImage.ImageNamed("subject_painting"),
                22 => NSImage.ImageNamed("subject_building"),
                23 => NSImage.ImageNamed("subject_teaching_assistant"),
                24 => NSImage.ImageNamed("subject_elder_care"),
                25 => NSImage.ImageNamed("subject_plumbing"),
                26 => NSImage.ImageNamed("subject_technology"),
                27 => NSImage.ImageNamed("subject_carpenter"),
                28 => NSImage.ImageNamed("subject_method_scientific_theory"),
                29 => NSImage.ImageNamed("subject_medicine"),
                30 => NSImage.ImageNamed("subject_pedagogy"),
                31 => NSImage.ImageNamed("subject_social_counseling"),
                32 => NSImage.ImageNamed("subject_sociology"),
                33 => NSImage.ImageNamed("subject_political_science"),
                34 => NSImage.ImageNamed("subject_dental_technology"),
                35 => NSImage.ImageNamed("subject_it"),
                36 => NSImage.ImageNamed("subject_jurisprudence"),
                37 => NSImage.ImageNamed("subject_nursing"),
                38 => NSImage.ImageNamed("subject_organisation_management"),
                39 => NSImage.ImageNamed("subject_psychology"),
                40 => NSImage.ImageNamed("subject_natural_science"),
                41 => NSImage.ImageNamed("subject_social_science"),
                42 => NSImage.ImageNamed("subject_domestic_science"),
                43 => NSImage.ImageNamed("subject_construction"),
                44 => NSImage.ImageNamed("subject_electronics"),
                45 => NSImage.ImageNamed("subject_graphics"),
                46 => NSImage.ImageNamed("subject_natural_science"),
                47 => NSImage.ImageNamed("subject_cooking"),
                48 => NSImage.ImageNamed("subject_electrical_engineering"),
                49 => NSImage.ImageNamed("subject_christmas"),
                50 => NSImage.ImageNamed("subject_medicine"),
                51 => NSImage.ImageNamed("subject_marketing"),
                52 => NSImage.ImageNamed("subject_language_comprehension"),
                53 => NSImage.ImageNamed("subject_visual_arts"),
                54 => NSImage.ImageNamed("subject_biotechnology"),
                55 => NSImage.ImageNamed("subject_design"),
                56 => NSImage.ImageNamed("subject_business_case"),
                57 => NSImage.ImageNamed("subject_vocational_subject"),
                58 => NSImage.ImageNamed("subject_business_law"),
                59 => NSImage.ImageNamed("subject_financing"),
                60 => NSImage.ImageNamed("subject_physics"),
                61 => NSImage.ImageNamed("subject_informatics"),
                62 => NSImage.ImageNamed("subject_international_economics"),
                63 => NSImage.ImageNamed("subject_chemistry"),
                64 => NSImage.ImageNamed("subject_communication_it"),
                65 => NSImage.ImageNamed("subject_basic_science_course"),
                66 => NSImage.ImageNamed("subject_organisation"),
                67 => NSImage.ImageNamed("subject_product_development"),
                68 => NSImage.ImageNamed("subject_study_area"),
                69 => NSImage.ImageNamed("subject_technique"),
                70 => NSImage.ImageNamed("subject_technology"),
                71 => NSImage.ImageNamed("subject_business_economics"),
                72 => NSImage.ImageNamed("subject_basic_economic_course"),
                73 => NSImage.ImageNamed("subject_nutritionist"),
                74 => NSImage.ImageNamed("subject_religion"),
                75 => NSImage.ImageNamed("subject_design"),
                76 => NSImage.ImageNamed("subject_baker"),
                77 => NSImage.ImageNamed("subject_property_service_technician"),
                78 => NSImage.ImageNamed("subject_butcher"),
                79 => NSImage.ImageNamed("subject_scaffolding_worker"),
                80 => NSImage.ImageNamed("subject_dental_assistant"),
                81 => NSImage.ImageNamed("subject_social_studies"),
                82 => NSImage.ImageNamed("subject_danish"),
                83 => NSImage.ImageNamed("subject_math"),
                84 => NSImage.ImageNamed("subject_religion"),
                85 => NSImage.ImageNamed("subject_maritime"),
                90 => NSImage.ImageNamed("subject_nutrition_and_health"),
                91 => NSImage.ImageNamed("subject_jurisprudence"),
                _ => null
            };

            // On null the image view keeps whatever image it already had.
            if (image != null)
                ImageView.Image = image;
        }

        /// <summary>
        /// The checkbox image is updated from the clicked state first. Only whether the box is now
        /// on is passed to the content; every other state passes false.
        /// </summary>
        private void CheckBox_Activated(object sender, EventArgs e)
        {
            CheckBox.SetCheckBoxImage(CheckBox.State);
            Item.Content.SetSelectedSubject(CheckBox.State == NSCellStateValue.On);
        }

        /// <summary>
        /// The image is read back from Item after the flip, so it follows the model. For example,
        /// Expanded false becomes true, and the expanded image is shown.
        /// </summary>
        private void ExpandButton_Activated()
        {
            Item.SetExpanded(!Item.Expanded);
            SetExpandedImage();

            ExpandEvent(this, null);
        }

        private void HandleReadTextEvent(object sender, string textToRead)
        {
            Item.MenuController.HandleReadTextEvent(this, textToRead);
        }

        /// <summary>
        /// Leaves the checkbox untouched when Item has no Content or the content returns no state.
        /// Otherwise the state and the image are set from the same value.
        /// </summary>
        private void DetermineSelectedState(object sender, EventArgs e)
        {
            var state = Item.Content?.DetermineSubjectSelectedState();
            if (state != null)
            {
                CheckBox.State = state.Value;
                CheckBox.SetCheckBoxImage(state.Value);
            }
        }

        /// <summary>
        /// Disposes and nulls each outlet still set; a second call finds them all null and does
        /// nothing.
        /// </summary>
        private void ReleaseDesignerOutlets()
        {
            if (CheckBox != null)
            {
                CheckBox.Dispose();
                CheckBox = null;
            }

            if (ExpandButton != null)
            {
                ExpandButton.Dispose();
                ExpandButton = null;
            }

            if (ImageView != null)
            {
                ImageView.Dispose();
                ImageView = null;
            }

            if (Label != null)
            {
                Label.Dispose();
                Label = null;
            }

            if (OverlayView != null)
            {
                OverlayView.Dispose();
                OverlayView = null;
            }
        }
    }
}
