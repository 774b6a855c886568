/*
 * A general slider whose range can be replaced after construction, labelling each position as a
 * split of the tick count into two counts.
 */
using AppKit;
using System;

namespace GuiMac.Utils.SliderManagers
{
    public class RatioSliderManager : GeneralSliderManager
    {
        public RatioSliderManager(NSSlider slider, NSTextField valueLabel, Action<int> sliderValueUpdatedCallback, int minTick, int maxTick) : base(slider, valueLabel, sliderValueUpdatedCallback, minTick, maxTick)
        {
        }
        
        /// <summary>
        /// This only repositions the slider and refreshes its label. It does not go through
        /// CommitChange, so the callback is not invoked and LastTick keeps its old value.
        /// </summary>
        public void SetTickCount(int minTick, int maxTick, int currentTick)
        {
            MinTick = minTick;
            MaxTick = maxTick;
            Slider.MinValue = minTick;
            Slider.MaxValue = maxTick;
            Slider.DoubleValue = currentTick;
            PrecomputeDisplayLabels();
            ShowTick();
        }
        
        protected override void PrecomputeDisplayLabels()
        {
            Labels = new string[TickCount];
            for (int i = 0; i < TickCount; i++)
            {
                // Labels count from the label index, not from the tick value. With MinTick 0 and
                // MaxTick 4 there are five labels, "0 / 4" through "4 / 0", and each pair sums to
                // 4.
                Labels[i] = $"{i} / {TickCount -1 - i}";
            }
        }
    }

}
