/*
 * Lower and upper bounds for the speed slider, 25% to 400%.
 */
namespace GuiWInFrame;

public class Consts
{
    public const double MinValueSpeedSlider = 0.25;
    public const double MaxValueSpeedSlider = 4; // 400%
}
