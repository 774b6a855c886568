using Shared;
using System.Windows;

namespace GuiWInFrame.ViewModels
{
    public enum IndicatorState
    {
        Active = 1,
        Inactive = 2,
        Completed = 3
    }
    
}
namespace GuiWInFrame
{
    /// <summary>
    /// An enumeration for the result of an alert event.
    /// </summary>
    public enum AlertWindowResult
    {
        /// <summary>
        /// No button was clicked.
        /// </summary>
        None,
        /// <summary>
        /// The OK button was clicked.
        /// </summary>
        OK,
        /// <summary>
        /// The Cancel button was clicked.
        /// </summary>
        Cancel,
        /// <summary>
        /// The Yes button was clicked.
        /// </summary>
        Yes,
        /// <summary>
        /// The No button was clicked.
        /// </summary>
        No
    }

    /// <summary>
    /// An enumeration for the button combinations provided.
    /// </summary>
    public enum AlertWindowButton
    {
        /// <summary>
        /// Displays a single OK button.
        /// </summary>
        OK,
        /// <summary>
        /// Displays an OK and Cancel button.
        /// </summary>
        OKCancel,
        /// <summary>
        /// Displays Yes, No, and Cancel buttons.
        /// </summary>
        YesNoCancel,
        /// <summary>
        /// Displays Yes, No buttons.
        /// </summary>
        YesNo
    }

    /// <summary>
    /// An enumeration for the default button.
    /// </summary>
    public enum AlertWindowDefaultButton
    {
        /// <summary>
        /// The OK button is pressed by default.
        /// </summary>
        OK,
        /// <summary>
        /// The Cancel button is pressed by default.
        /// </summary>
        Cancel,
        /// <summary>
        /// The Yes button is pressed by default.
        /// </summary>
        Yes,
        /// <summary>
        /// The No button is pressed by default.
        /// </summary>
        No

    }
}
namespace GuiWInFrame.SpeechToTextView
{
    enum SpeechToTextButtonState
    {
        Idle,
        Recording,
        Processing
    }

}
namespace GuiWInFrame
{
    public enum SttState
    {
        Idle,
        Recording,
        Processing
    }
}
namespace GuiWin.Audio
{
    public enum RecordingState
    {
        Stopped,
        Monitoring,
        Recording, 
        RequestedStop,
    }
}
namespace GuiWInFrame
{
    public enum DockedEdge
    {
        None,
        Left,
        Right,
        Top,
        Bottom
    }
   
}
namespace GuiWInFrame
{
   public enum ConstituentImageType
    {
        X_AND_O,
        S_AND_V
    };
  

}
namespace GuiWInFrame
{
    public enum MarkupLegend
    {
        Symbols,
        LinesAndWaves
    }
}
namespace GuiWInFrame
{
    internal interface IPosInterface
    {
        int PosType { get; set; }
    }
}
