using System;
using AppKit;
using Foundation;
using GuiMac.Utils;

namespace GuiMac.GUI_Classes
{
	public delegate void DragStartedDelegate();

	/// <summary>
	/// An ImageView which supports dragging
	/// </summary>
	[Register("DragableView")]
	public class DragableView : NSImageView, ITrackable
	{
		/// <summary>
		/// Object helping with tracking setup
		/// </summary>
		private TrackableComponent<DragableView> _trackableComponent;

		/// <summary>
		/// Flag to disable hand cursor etc
		/// </summary>
		public bool EnableCursor { get; init; }

		/// <summary>
		/// Indicates if the mouse is currently dragging the object
		/// </summary>
		private bool _isDragging;

		/// <summary>
		/// Flag to enable/disable dragging
		/// </summary>
		public bool DraggingEnabled = true;

		/// <summary>
		/// The Mouse is currently within the areas of these object
		/// </summary>
		public event EventHandler MouseEnterEvent;

		/// <summary>
		/// The Mouse has left the areas of these object
		/// </summary>
		public event EventHandler MouseExitEvent;

		/// <summary>
		/// Dragging started
		/// </summary>
		public event EventHandler DragStarted;

		/// <summary>
		/// Reads the current content of the shell at this location
		/// </summary>
		public event EventHandler<string> ReadTextEvent;

		/// <summary>
		/// Create a new draggable view
		/// </summary>
		public DragableView()
		{
			// Set tooltip mouse tracking for cursor and buddy shadowing
			_trackableComponent = new TrackableComponent<DragableView>(this,
				NSTrackingAreaOptions.MouseEnteredAndExited
				| NSTrackingAreaOptions.ActiveAlways,
				false
			);
			_trackableComponent.RecreateTrackingArea();
		}

		public override void UpdateTrackingAreas()
		{
			base.UpdateTrackingAreas();
			_trackableComponent?.RecreateTrackingArea();
		}

		public override void MouseDragged(NSEvent theEvent)
		{
			base.MouseDragged(theEvent);

			if (!_isDragging)
			{
				_isDragging = true;
				DragStarted?.Invoke(this, EventArgs.Empty);
			}

			//Perform Dragging if enabled
			if (DraggingEnabled)
			{
				Window.PerformWindowDrag(theEvent);
			}
		}

		public override void MouseUp(NSEvent theEvent)
		{
			base.MouseUp(theEvent);

			_isDragging = false;
		}

		/// <summary>
		/// Read text from shell
		/// </summary>
		public void ReadText()
		{
			ReadTextEvent?.Invoke(this, ToolTip);
		}

		public override void MouseEntered(NSEvent theEvent)
		{
			base.MouseEntered(theEvent);
			_trackableComponent?.ReadTimer.Stop();
			_trackableComponent?.ReadTimer.Start();
			MouseEnterEvent?.Invoke(this, EventArgs.Empty);

		}

		public override void MouseExited(NSEvent theEvent)
		{
			base.MouseExited(theEvent);
			_trackableComponent?.ReadTimer.Stop();
			MouseExitEvent?.Invoke(this, EventArgs.Empty);
		}

		/// <summary>
		/// Add hand cursor
		/// </summary>
		public override void ResetCursorRects()
		{
			if (EnableCursor && Enabled && DraggingEnabled)
			{
				AddCursorRect(Bounds, NSCursor.OpenHandCursor);
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				_trackableComponent?.Dispose();
				_trackableComponent = null;
			}

			base.Dispose(disposing);
		}

		void ReleaseDesignerOutlets ()
		{
		}
	}
}
