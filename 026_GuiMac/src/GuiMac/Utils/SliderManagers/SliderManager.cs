/*
 * Base for objects that treat an AppKit NSSlider as a discrete integer range from MinTick to
 * MaxTick, with a precomputed label per tick shown in an optional text field. Subclasses set
 * Slider, ValueLabel and the range, then call Init, which configures the slider and routes its
 * action to SliderChanged through an Objective-C selector. Each slider event is rounded to a tick,
 * snapped onto it, and passed to CommitChange only when the tick differs from LastTick. Overrides
 * do their work and then call the base to record the tick. Deriving from NSObject lets the slider
 * target this instance.
 */
using System;
using Foundation;
using AppKit;
using ObjCRuntime;

namespace GuiMac.Utils.SliderManagers
{
    public abstract class SliderManager : NSObject
    {
        protected int MinTick;
        protected int MaxTick;
        /// <summary>
        /// Inclusive count, e.g. 0 to 20 gives 21 ticks and 21 labels.
        /// </summary>
        protected int TickCount => MaxTick - MinTick + 1;

        protected NSSlider Slider;
        protected NSTextField ValueLabel;
        protected string[] Labels;
        /// <summary>
        /// Starting at int.MinValue means the first real tick never matches, so the first change
        /// always commits.
        /// </summary>
        protected int LastTick = int.MinValue;

        protected void Init()
        {
            Slider.MinValue = MinTick;
            Slider.MaxValue = MaxTick;
            Slider.TickMarkPosition = NSTickMarkPosition.Below;
            Slider.TickMarksCount = 0;
            Slider.AllowsTickMarkValuesOnly = true;
            Slider.Continuous = true;

            // The slider calls the exported sliderChanged: method on this object, so the Export
            // name and the selector string must stay identical.
            Slider.Target = this;
            Slider.Action = new Selector("sliderChanged:");

            // Labels must exist before ShowTick, which indexes into them.
            PrecomputeDisplayLabels();

            // Initialize display
            var tick = CurrentTick();
            ShowTick(tick);
        }

        [Export("sliderChanged:")]
        void SliderChanged(NSSlider sender)
        {
            var continuousValue = sender.DoubleValue;
            // With Continuous set, this runs repeatedly while dragging, and each value is rounded
            // to the nearest tick.
            var roundedTick = RoundedTick(continuousValue);

            // If rounding changed the slider’s displayed value, fix it
            if (Math.Abs(sender.DoubleValue - roundedTick) > double.Epsilon)
            {
                Slider.DoubleValue = roundedTick;
            }

            // If we haven't actually changed ticks since the last time,
            // do nothing. This prevents repeated events if the mouse 
            // is just wiggling but not crossing into a new tick boundary.
            if (roundedTick == LastTick)
            {
                return;
            }

            // Subclass overrides decide what a committed tick does, and the base records LastTick.
            CommitChange(roundedTick);
        }

        protected int CurrentTick()
        {
            return RoundedTick(Slider.DoubleValue);
        }

        protected int RoundedTick(double sliderValue)
        {
            // The value is clamped before rounding, so out-of-range values land on an end tick.
            // Math.Round rounds halves to even, so 2.5 gives 2 and 3.5 gives 4.
            return (int)Math.Round(Math.Clamp(sliderValue, MinTick, MaxTick));
        }

        protected void ShowTick(int tick)
        {
            if (ValueLabel != null)
            {
                // Shifts the tick to a zero-based index, e.g. tick 5 with MinTick 3 reads
                // Labels[2].
                var convertedTick = Math.Clamp(tick, MinTick, MaxTick) - MinTick;
                ValueLabel.StringValue = Labels[convertedTick];
            }
        }

        public void ShowTick()
        {
            // The slider value is truncated rather than rounded here, so 3.9 shows the label for
            // tick 3.
            ShowTick((int)Slider.DoubleValue);
        }
        
        protected virtual void CommitChange(int tick)
        {
            LastTick = tick;
        }

        protected virtual void PrecomputeDisplayLabels()
        {
            Labels = new string[TickCount];
            for (var i = 0; i < TickCount; i++)
            {
                Labels[i] = (i + MinTick).ToString();
            }
        }
    }
}
