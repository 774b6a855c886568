/*
 * Holds an image, name, active flag and Guid identifier, all freely settable and raising no change
 * notifications.
 */
using System;
using System.Windows.Media;

namespace GuiWInFrame
{
    public class ProfileListViewModel
    {
        public ImageSource Image { get; set; }

        public string Name { get; set; }

        public bool Active { get; set; }

        public Guid Id { get; set; }
    }
}
