using System;
using System.Globalization;

namespace GuiMac
{
	/// <summary>
	/// Converts between the reading speed (1.0 is normal, from 0.25 to 4.0) and the position of the speed slider
	/// (0 to 20 ticks, normal speed in the middle, the speed doubling every 5 ticks).
	/// </summary>
	public static class SpeedValueConverter
	{
		const double MinSpeed = 0.25;
		const double MaxSpeed = 4.0;
		const double NormalTick = 10;
		const double TicksPerDoubling = 5;

		public static double ConvertFromSliderValue(double sliderValue)
		{
			return Math.Round(Math.Pow(2, (sliderValue - NormalTick) / TicksPerDoubling), 2);
		}

		public static double ConvertFromSliderValue(int sliderValue)
		{
			return ConvertFromSliderValue((double)sliderValue);
		}

		public static double ConvertToSliderValue(double speed)
		{
			speed = Math.Clamp(speed, MinSpeed, MaxSpeed);
			return NormalTick + TicksPerDoubling * Math.Log2(speed);
		}

		/// <summary>
		/// The speed the user typed, or -1 when it is no number within the speeds the reader takes.
		/// </summary>
		public static double ConvertFromUserValue(string userValue)
		{
			if (!double.TryParse(userValue, NumberStyles.Float, CultureInfo.CurrentCulture, out var speed) || speed < MinSpeed || speed > MaxSpeed)
			{
				return -1;
			}

			return Math.Round(speed, 2);
		}
	}
}
