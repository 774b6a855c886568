/*
 * Exposes a wrapped MvButton's image source, id as text and title as read-only properties, read
 * from the button on every access.
 */
using System.Windows.Media;
using GuiWInFrame.Controls;

namespace GuiWInFrame
{
    internal class MenuListViewModel
    {
        private readonly MvButton _button;

        public MenuListViewModel(MvButton button)
        {
            _button = button;
        }

        public ImageSource Image => _button.Img.Source;
        public string Id => _button.Id().ToString();
        public string Name => _button.Title;
    }
}
