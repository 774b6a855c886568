/*
 * Holds the values a correction popup binds to: the analysed item, its current and corrected text,
 * the error type and an explanation. Every setter stores the value and raises PropertyChanged
 * under its own name, even when the value is unchanged, so bindings re-read on every assignment.
 */
using System.ComponentModel;

namespace GuiWInFrame
{
    public class CorrectionPopupViewModel : INotifyPropertyChanged
    {
        private Shared.IAnalysisTextItem _analysisTextItem;

        private string _explanation;

        private string _currentText;

        private string _correctionText;

        private string _errorType;

        public event PropertyChangedEventHandler PropertyChanged;

        public string ErrorType
        {
            get => _errorType;

            set
            {
                _errorType = value;
                OnPropertyChanged();
            }
        }

        public string CorrectionText
        {
            get => _correctionText;

            set
            {
                _correctionText = value;
                OnPropertyChanged();
            }
        }

        public string CurrentText
        {
            get => _currentText;

            set
            {
                _currentText = value;
                OnPropertyChanged();
            }
        }

        public Shared.IAnalysisTextItem AnalysisTextItem
        {
            get => _analysisTextItem;

            set
            {
                _analysisTextItem = value;
                OnPropertyChanged();
            }
        }

        public string Explanation
        {
            get => _explanation;

            set
            {
                _explanation = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The name defaults to the calling property's name through CallerMemberName; with no
        /// subscribers the handler is null and nothing is raised.
        /// </summary>
        private void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string name = null) => this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
    }
}
