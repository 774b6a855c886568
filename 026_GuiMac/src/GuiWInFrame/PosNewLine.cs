/*
 * Implements IPosInterface with nothing but a settable integer PosType.
 */
namespace GuiWInFrame
{
    internal class PosNewLine : IPosInterface
    {
        public int PosType { get; set; }

        public PosNewLine()
        {
        }
    }
}
