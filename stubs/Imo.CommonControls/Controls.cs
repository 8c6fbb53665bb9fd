// Stand-in for the maker's Imo.CommonControls assembly, which is not available: its buttons are
// plain WPF buttons, with the dialog and button option types the client names.
using System.Windows.Controls;

namespace Imo.CommonControls
{
    public class SvgButton : Button { }

    public class FilledButton : Button { }

    public class TonalButton : Button { }

    public class OutlineButton : Button { }

    public class BorderlessButton : Button { }

    public class ImoDialogAction { }

    public enum ImoDialogType { BasicDialog }

    public enum ImoActionButtonDirection { Horizontal }

    public enum ImoButtonIconPosition { Left }
}
