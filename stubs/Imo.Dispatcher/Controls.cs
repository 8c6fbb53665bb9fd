// Stand-in for the controls of the maker's Imo.Dispatcher assembly, which is not available:
// each is a plain subclass of the nearest WPF control, so the client's XAML loads.
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Imo.Dispatcher.CommonUserControls
{
    public class WindowResizeGrip : ResizeGrip { }

    public class ImoContactIcon : Image { }

    public class ImoSelfIcon : Image { }

    public class ImoSearchBox : TextBox { }

    public class ImoTextBox : TextBox { }
}

namespace Imo.Dispatcher.Controls
{
    public class Toast : ContentControl { }

    public class SimpleTextBlockWithEmoji : TextBlock { }
}

namespace Imo.Dispatcher.ImoTitleBar
{
    public class MaxTitleBar : ContentControl { }
}
