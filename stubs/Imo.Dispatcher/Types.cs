// Stand-in for the C# types of the maker's Imo.* assemblies (base classes, data models,
// resources and product constants), which are not available: only what the client uses.
using System;
using System.Reflection;

namespace Imo.Dispatcher.Base
{
    public abstract class BaseViewModel { }

    public abstract class BaseListViewModel<T> : BaseViewModel { }

    public abstract class BasePlug { }
}

namespace Imo.DataModel.Models
{
    public abstract class BaseModel { }

    public class ThemeModel { }
}

namespace Imo.DataModel.Enums
{
    public enum QRCodeStatus { }
}

namespace Imo.ZensalioDataStatistics.Workers
{
    public class AppServiveTimeWorker { }
}

namespace Imo.CommonHelper
{
    public static class ProductInfo
    {
        /// <summary>The version of the running program.</summary>
        public static Version Version => (Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly()).GetName().Version;
    }

    public static class DefaultConstants
    {
        /// <summary>Name of the log folder inside the app data folder.</summary>
        public const string APP_LOG_DIR = "Logs";
    }
}

namespace Imo.CommonHelper.IMOResources
{
    /// <summary>
    /// No language tables ship with this stand-in, so a key is its own text.
    /// </summary>
    public static class LanguageManager
    {
        public static string GetValueByKey(string key) => key;
    }

    public static class LanguageConstants
    {
        public const string NoNetworConnection = nameof(NoNetworConnection);
        public const string SinginUnavailable = nameof(SinginUnavailable);
        public const string TryAgainLatter = nameof(TryAgainLatter);
        public const string DialogTitlePlaceholder = nameof(DialogTitlePlaceholder);
        public const string DialogBodyPlaceholder = nameof(DialogBodyPlaceholder);
    }

    public class CountryCodeData { }
}
