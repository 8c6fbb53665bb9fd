// Stand-in for the WPF UI control library (assembly WPFUI), which no registry here serves:
// plain subclasses of the nearest WPF controls.
using System.Windows.Controls;

namespace WPFUI.Controls
{
    public class ToggleSwitch : CheckBox { }

    public class NavigationItem : Button { }
}
