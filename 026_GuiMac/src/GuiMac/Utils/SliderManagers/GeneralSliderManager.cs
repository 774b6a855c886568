/*
 * Drives a slider over a caller-given integer range, showing each tick's label and passing every
 * committed tick to a required callback. The value label may be null, in which case only the
 * callback runs.
 */
using AppKit;
using System;

namespace GuiMac.Utils.SliderManagers
{
    public class GeneralSliderManager : SliderManager
    {
        readonly Action<int> _sliderValueUpdatedCallback;
        public GeneralSliderManager(NSSlider slider, NSTextField valueLabel, Action<int> sliderValueUpdatedCallback, int minTick, int maxTick)
        {
            Slider = slider ?? throw new ArgumentNullException(nameof(slider));
            ValueLabel = valueLabel;
            _sliderValueUpdatedCallback = sliderValueUpdatedCallback ?? throw new ArgumentNullException(nameof(sliderValueUpdatedCallback));
            MinTick = minTick;
            MaxTick = maxTick;
            // Init must run last, because it copies MinTick and MaxTick onto the slider and builds
            // the labels from that range.
            Init();
        }

        protected override void CommitChange(int tick)
        {
            // Clamping keeps the callback inside the range even for direct calls, and the base
            // call afterwards records LastTick so a repeat of this tick is skipped.
            tick = Math.Clamp(tick, MinTick, MaxTick);
            ShowTick(tick);
            _sliderValueUpdatedCallback(tick);
            base.CommitChange(tick);
        }
    }
}
