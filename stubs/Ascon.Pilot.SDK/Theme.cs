// Stand-in for Pilot's theme (Ascon.Pilot.Theme): the host's icons and toolbar item types.
using System.Collections;
using System.Windows.Media;

namespace Ascon.Pilot.Theme
{
    // Pilot's icon art is not here: the stand-in gives no images, and the toolbar shows the items' text.
    public class Icons
    {
        public static Icons Instance { get; } = new Icons();

        public ImageSource CreateIcon => null;
        public ImageSource RemoveIcon => null;
    }
}

namespace Ascon.Pilot.Theme.Controls
{
    public interface IToolbarButtonItem
    {
    }

    public interface IToolbarMenuButtonItem : IToolbarButtonItem
    {
        IEnumerable Menu { get; }
    }
}
