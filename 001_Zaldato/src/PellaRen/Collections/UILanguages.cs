/*
 * Keeps static culture state for the user interface: a sequence of languages, a label, and default
 * and system cultures.
 */
using NLog;
using System.Collections.Generic;

namespace PellaRen.Collections
{
    internal class UILanguages
    {
        private static IEnumerable<System.Globalization.CultureInfo> languages;

        /// <summary>
        /// As a const, this label is compiled into each place that uses it.
        /// </summary>
        public const string STRING_SYSTEM_LANGUAGE = "System language";

        public static readonly System.Globalization.CultureInfo DefaultCultureInfo;
        public static readonly System.Globalization.CultureInfo SystemCultureInfo;
    }
}
