/*
 * Maps a fixed 0 to 20 tick slider onto a reading speed through SpeedValueConverter. Each
 * committed tick writes the converted speed into the supplied ReadingSpeedConfig and passes that
 * same instance to the callback. Plus and minus handlers step the slider one tick at a time
 * through the same commit path as dragging. Labels show the converted speed with two decimals.
 */
using AppKit;
using System;
using Shared;

namespace GuiMac.Utils.SliderManagers
{
    public class ReadingSpeedSliderManager : SliderManager
    {
        private const int ReadingSpeedMinTick = 0;
        private const int ReadingSpeedMaxTick = 20;
        private readonly ReadingSpeedConfig _readingSpeedConfig;
        private readonly Action<ReadingSpeedConfig> _readingSpeedUpdatedCallback;

        public ReadingSpeedSliderManager(NSSlider slider, NSTextField valueLabel, ReadingSpeedConfig readingSpeedConfig, Action<ReadingSpeedConfig> triggerReadingSpeedUpdatedAction)
        {
            Slider = slider ?? throw new ArgumentNullException(nameof(slider));
            ValueLabel = valueLabel ?? throw new ArgumentNullException(nameof(valueLabel));
            _readingSpeedConfig = readingSpeedConfig ?? throw new ArgumentNullException(nameof(readingSpeedConfig));
            _readingSpeedUpdatedCallback = triggerReadingSpeedUpdatedAction ?? throw new ArgumentNullException(nameof(triggerReadingSpeedUpdatedAction));
            MinTick = ReadingSpeedMinTick;
            MaxTick = ReadingSpeedMaxTick;
            Init();
        }

        public void Plus_Activated(object sender, EventArgs e)
        {
            // The step saturates at 20. Already at 20 with 20 committed, the result equals
            // LastTick and nothing happens.
            var tick = Math.Min(ReadingSpeedMaxTick, CurrentTick() + 1);
            if (tick == LastTick)
            {
                return;
            }

            // The slider is moved by hand because CommitChange only updates the label and the
            // config, not the slider position.
            Slider.DoubleValue = tick;
            CommitChange(tick);
        }
        
        /// <summary>
        /// Mirrors Plus_Activated, saturating at 0 instead of 20.
        /// </summary>
        public void Minus_Activated(object sender, EventArgs e)
        {
            var tick = Math.Max(0, CurrentTick() - 1);
            if (tick == LastTick)
            {
                return;
            }
            
            Slider.DoubleValue = tick;
            CommitChange(tick);
        }
        
        protected override void CommitChange(int tick)
        {
            tick = Math.Clamp(tick, MinTick, MaxTick);
            ShowTick(tick);
            var speedValue = SpeedValueConverter.ConvertFromSliderValue(tick);
            // The config object is changed in place, so the callback and any other holder of this
            // instance see the new speed.
            _readingSpeedConfig.ReadingSpeed = speedValue;
            _readingSpeedUpdatedCallback(_readingSpeedConfig);
            base.CommitChange(tick);
        }
        
        protected override void PrecomputeDisplayLabels()
        {
            Labels = new string[TickCount];
            for (var i = 0; i < TickCount; i++)
            {
                var v = SpeedValueConverter.ConvertFromSliderValue(i);
                // "f2" gives fixed-point text with two decimals, e.g. 1.5 becomes "1.50", using
                // the current culture's decimal separator.
                Labels[i] = v.ToString("f2");
            }
        }
    }
}
