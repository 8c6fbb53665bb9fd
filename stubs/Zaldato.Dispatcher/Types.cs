// Stand-in for the maker's Zaldato.Dispatcher, Zaldato.DataModel and Zaldato.Language
// assemblies, which are not available: only the types the client names.
using System.Resources;
using System.Windows.Controls;

namespace Zaldato.Dispatcher.CommonUserControls
{
    public class ZaldatoTextBox : TextBox { }
}

namespace Zaldato.Dispatcher.Base
{
    public abstract class BaseViewModel { }
}

namespace Zaldato.DataModel.Enums
{
    public enum QRCodeStatus { }
}

namespace Zaldato.Language
{
    /// <summary>
    /// The language resources are not shipped, so there is no resource manager and each string
    /// is null, which the client's callers allow for.
    /// </summary>
    public static class ResStr
    {
        public static ResourceManager ResourceManager => null;

        public static string String1448 => ResourceManager?.GetString(nameof(String1448));

        public static string UserOnlineStatusError => ResourceManager?.GetString(nameof(UserOnlineStatusError));
    }
}
