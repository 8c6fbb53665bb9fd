// Stand-in for the maker's Zaldato.CommonControls assembly, which is not available: plain
// subclasses of the nearest WPF controls.
using System.Windows.Controls;

namespace Zaldato.CommonControls
{
    public class Waitting : ProgressBar
    {
        public Waitting() { IsIndeterminate = true; }
    }

    public class SvgButton : Button { }

    /// <summary>
    /// Draws no SVG; SetImageUri only asks for the content to be drawn again.
    /// </summary>
    public class SvgViewboxEx : Viewbox
    {
        public void SetImageUri() => InvalidateVisual();
    }
}
