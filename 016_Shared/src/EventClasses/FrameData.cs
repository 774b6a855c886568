/*
 * A mutable rectangle of doubles. Its constructor takes height before width, so arguments must
 * come in the order x, y, height, width.
 */
namespace Shared.EventClasses
{
	public class FrameData
	{
		public FrameData(double x, double y, double height, double width)
		{
			X = (x);
			Y = (y);
			Height = (height);
			Width = (width);
		}

		public double X { get; set; }
		public double Y { get; set; }
		public double Height { get; set; }
		public double Width { get; set; }
	}
}
