/*
 * Settings window that starts an OCR job and later saves its result. Choosing a file builds
 * OCRProcessSettings from the file dialog and combo boxes. It writes the chosen locale, PDF format
 * and output format back into the shared OCRConfig, notifies the toolbar through
 * InvokeOcrConfigUpdated, and raises BeginOCR, which the constructor wires to the toolbar's
 * SendStartOCR. SaveFile is then called with those settings to move the temporary output to a
 * user-chosen path and optionally open it. Hovering over an element starts a one-shot one-second
 * timer that raises ReadTooltipsText with that element's text unless the pointer leaves first.
 */
using GuiWInFrame.ExtensionMethods;
using Microsoft.Win32;
using Shared;
using Shared.Helpers;
using Shared.Interfaces;
using System;
using System.IO;
using System.ComponentModel;
using System.Diagnostics;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using GuiWInFrame.Properties;

namespace GuiWInFrame
{
    /// <summary>
    /// Interaction logic for OCRSettingsWindow.xaml
    /// </summary>
    public partial class OCRSettingsWindow : Window, IOcrSettingsGui
    {
        private readonly ILog _log;

        private readonly IResourceManager _resourceManager;

        private OCRConfig _ocrConfig;

        private readonly ToolbarWindow _parent;

        private OpenFileDialog _openFileDialog;

        private LanguageConvert _languageConvert;

        /// <summary>
        /// Public delegate field rather than an event; the constructor subscribes the parent
        /// toolbar to it.
        /// </summary>
        public EventHandler<OCRProcessSettings> BeginOCR;

        /// <summary>
        /// No SynchronizingObject is set, so Elapsed and the ReadTooltipsText it raises run on a
        /// thread-pool thread, not the UI thread.
        /// </summary>
        private System.Timers.Timer _timer;

        private string _textToRead;

        public OCRSettingsWindow(ILog log, IResourceManager resourceManager, OCRConfig config, ToolbarWindow parent)
        {

            _log = log;

            _languageConvert = new LanguageConvert(resourceManager.GetLanguageMap(Resource.ResourceManager));

            _resourceManager = resourceManager;

            _ocrConfig = config;

            _parent = parent;

            BeginOCR += _parent.SendStartOCR;

            // AutoReset false makes it fire once per Start, 1000 ms after the pointer enters an
            // element.
            _timer = new System.Timers.Timer
            {
                AutoReset = false,
                Enabled = false,
                Interval = 1000
            };

            _timer.Elapsed += ReadTimer_Elapsed;

            InitializeComponent();

            InitFileDialog();
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Cancelling the close and hiding instead keeps this instance, its timer and its
            // subscriptions alive for the next time it is shown.
            e.Cancel = true;
            Hide();
        }

        private void InitFileDialog()
        {

            _openFileDialog = new OpenFileDialog();

            _openFileDialog.Filter = "PDF files (*.pdf)|*.pdf|Image Files(*.png;*.jpg;*.tiff;.jpeg)|*.png;*.jpg;*.tiff;*.jpeg";
        }

        /// <summary>
        /// Rebuilds the list from scratch: each display name becomes the item content, its ISO code
        /// goes in Tag, and the item matching the configured Locale by compareISO is preselected.
        /// </summary>
        private void InitLanguageComboBox()
        {

            LanguageCombo.Items.Clear();

            foreach (var s in _languageConvert.Sorted())
            {

                var cbItem = new ComboBoxItem();

                cbItem.Content = s.Key;

                cbItem.Tag = s.Value;

                cbItem.IsSelected = _languageConvert.compareISO(s.Value, _ocrConfig.Locale);

                LanguageCombo.Items.Add(cbItem);
            }
        }

        private void ChooseFileButton_Click(object sender, RoutedEventArgs e)
        {

            if (_openFileDialog.ShowDialog() == true)
            {
                _log.LogStandard(GetType(), "Selected file: " + _openFileDialog.FileName);

                // The window is hidden before BeginOCR is raised, so it is out of the way while
                // the toolbar runs the job.
                Hide();

                var settings = GetProcessSettings();
                //this raises an event that is sent on the toolbar window
                BeginOCR?.Invoke(this, settings);
            }
        }

        private OCRProcessSettings GetProcessSettings()
        {

            // outputFile is a random name in the temp folder that the OCR job writes to and that
            // SaveFile later moves.
            var settings = new OCRProcessSettings
            {
                inputFile = _openFileDialog.FileName,
                OutputFormat = OutPutFormatCombo.Text,
                outputFile = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())
            };

            string fileName = Path.GetFileNameWithoutExtension(_openFileDialog.FileName);

            string fileExt = Path.GetExtension(_openFileDialog.FileName);

            // The "-OCR" suffix keeps the suggested name from matching the input. For example,
            // "scan.pdf" with output format "pdf" matches case-insensitively and suggests
            // "scan-OCR.pdf", while "docx" suggests "scan.docx".
            if (string.Compare("." + settings.OutputFormat, fileExt, true) == 0)
            {

                fileName = fileName + "-OCR";
            }

            settings.suggestedOutputFile = fileName + "." + settings.OutputFormat;

            settings.language = _languageConvert.toABBYYFromDisplayName(LanguageCombo.Text);

            // The PDF format comes from the selected item's Tag, not its displayed text, so an
            // item must be selected here.
            settings.PDFFormat = (PDFOutputFormatCombo.SelectedItem as ComboBoxItem).Tag as string;

            settings.mode = OCRProcessingModes.getText;

            string iso;

            // Looks up the ISO code by display name; the saved locale is only overwritten when a
            // non-empty code is found.
            _languageConvert.Sorted().TryGetValue(LanguageCombo.Text, out iso);

            if (!string.IsNullOrEmpty(iso))
            {
                //locale saved in user config
                _ocrConfig.Locale = iso;
            }

            // Only "TEXT_ON_IMAGE", compared case-insensitively, maps to TextOnImage; any other
            // value, null included, maps to ImageOnText.
            _ocrConfig.PDFexportFormat = string.Compare(settings.PDFFormat, "TEXT_ON_IMAGE", true) == 0 ? PDFExportFormat.TextOnImage : PDFExportFormat.ImageOnText;

            _ocrConfig.outputFormat = settings.OutputFormat;

            // The toolbar is notified only after all three config fields have been updated.
            _parent.InvokeOcrConfigUpdated(_ocrConfig);

            return settings;
        }

        private SaveFileDialog GetSaveDialog(OCRProcessSettings settings)
        {

            return new SaveFileDialog
            {
                InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal),
                Filter = "(*." + settings.OutputFormat + ")|*." + settings.OutputFormat,
                FileName = settings.suggestedOutputFile
            };
        }

        /// <summary>
        /// Expects settings from GetProcessSettings whose outputFile has already been written. A
        /// cancelled dialog moves nothing, and the file is opened only when the move succeeded and
        /// OpenFileAfterSave is set.
        /// </summary>
        public void SaveFile(OCRProcessSettings settings)
        {
            var saveFileDialog = GetSaveDialog(settings);

            if (saveFileDialog.ShowDialog() == true)
            {

                var success = MoveFile(settings.outputFile, saveFileDialog.FileName);

                if (_ocrConfig.OpenFileAfterSave && success)
                {
                    OpenFile(saveFileDialog.FileName);
                }
            }
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            Hide();
        }


        private bool MoveFile(string fromPath, string toPath)
        {
            try
            {
                // File.Move throws when the destination exists, so the existing file the user
                // chose to overwrite is deleted first.
                if (File.Exists(toPath))
                {
                    File.Delete(toPath);
                }
                File.Move(fromPath, toPath);
                return true;
            }
            catch (Exception ex)
            {
                _log.LogDebug(GetType(), "Error moving file" + ex.Message);
                MessageBox.Show(ex.Message);
                return false;
            }
        }



        private bool OpenFile(string fullFilePath)
        {

            try
            {
                // With the default ProcessStartInfo settings on .NET Framework, the path is opened
                // through the shell with the file's associated application.
                Process.Start(new ProcessStartInfo(fullFilePath));
                return true;
            }
            catch (Exception ex)
            {
                _log.LogDebug(GetType(), "Error opening file" + ex.Message);
                return false;
            }
        }

        private void ReadTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Reads whatever text the most recent MouseEnter stored.
            ReadTooltipsText?.Invoke(this, _textToRead);
        }

        private void Speech_MouseEnter(object sender, MouseEventArgs e)
        {

            // The timer starts only when the element yields text; otherwise the miss is logged and
            // nothing is read.
            var textEle = sender as UIElement;
            if (textEle != null)
            {
                _textToRead = textEle.GetUIElementText();
                if (_textToRead != null)
                {
                    _timer.Start();
                }
                else
                {
                    _log.LogDebug(GetType(), $"GetUIElementText could not find any text in element: {textEle.GetType()}");
                }
            }
        }

        private void Speech_MouseLeave(object sender, MouseEventArgs e)
        {
            // Stopping cancels a pending read, so leaving an element within a second reads
            // nothing.
            _timer.Stop();
        }
        /// <summary>
        /// Event fires to ask for text to be read.
        /// </summary>
        public event EventHandler<string> ReadTooltipsText;

        public void ProfileLanguageChanged(object sender, string profileLanguage)
        {

            // The locale is set before the combo box is rebuilt so that the new language is the
            // one preselected.
            _ocrConfig.Locale = profileLanguage;
            InitLanguageComboBox();
        }
    }
}
