/*
 * Content control for message text that may hold links. A URL regex is built from prefix, host,
 * port and path pieces, and a whitespace regex tokenizes the text; both are compiled once per
 * type. Message and PanelWidth have change callbacks, LastLineMsgSpaceWidth holds the usable width
 * of the last line, and TextTrimming is borrowed from TextBlock. Shared styling patterns are
 * loaded once from Imo.CommonAssets.
 */
using ImoEmojiInfoManager;
using System;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;

namespace Zaldato.Main.Notification;

/// <summary> 
/// Represents a text block that contains may contains a hyperlink(s).
/// </summary>
public partial class MessageTextBlock : ContentControl
{
    private bool containsSelection;
    private const string urlPrefix = @"(?:(?:https?|ftp)://|\bwww\.)";
    private const string urlDomain = @"[A-Za-z0-9\.\-]+";
    /// <summary>
    /// The colon port takes one to five digits, and no range check is made, so a colon followed by
    /// 99999 still matches.
    /// </summary>
    private const string urlPort = @"(?:\:[0-9]{1,5})?";
    /// <summary>
    /// After the host, port and an optional slash, \S* takes every non-space character, so a comma
    /// or period stuck to the end of a link becomes part of the match.
    /// </summary>
    private const string urlRegexString =
            "(" + urlPrefix + urlDomain + // protocol & host
            urlPort + @"(?:\/)?" + // port & subfolders
            @"\S*)"; // resource

    private static readonly Regex tokenizerRegex = new Regex(@"\s+");
    private static readonly Regex urlRegex = new Regex(urlRegexString, RegexOptions.IgnoreCase);
    /// <summary>
    /// Loaded in the static initializer; if the resource cannot be loaded, the first use of the
    /// type fails with TypeInitializationException, and the as-cast yields null when the resource
    /// is not a ResourceDictionary.
    /// </summary>
    private static readonly ResourceDictionary patternsDictionary =
            Application.LoadComponent(new Uri("/Imo.CommonAssets;component/controls/messageTextBlock/Patterns.xaml", UriKind.Relative)) as ResourceDictionary;


    /// <summary>
    /// The dependency property of the content property.
    /// </summary>
    public static readonly DependencyProperty MessageProperty =
        DependencyProperty.Register(nameof(Message), typeof(string), typeof(MessageTextBlock),
            new PropertyMetadata(null, OnMessagePropertyChanged));

    /// <summary>
    /// 最后一行的有效宽度
    /// </summary>
    public static readonly DependencyProperty LastLineMsgSpaceWidthProperty = DependencyProperty.Register(
            "LastLineMsgSpaceWidth",
            typeof(double),
            typeof(MessageTextBlock),
            new PropertyMetadata((double)0)
        );

    /// <summary>
    /// 输入框的整体宽度依赖属性；和 panelMsgVerticalGrid 的宽度同步
    /// </summary>
    public static readonly DependencyProperty PanelWidthProperty = DependencyProperty.Register(
            "PanelWidth",
            typeof(double),
            typeof(MessageTextBlock),
            new PropertyMetadata((double)0, OnPanelWidthPropertyChanged)
        );

    /// <summary>
    /// Extends <see cref="TextBlock.TextTrimming"/>
    /// </summary>
    public static readonly DependencyProperty MessageTextBlockTextTrimmingProperty =
        TextBlock.TextTrimmingProperty.AddOwner(typeof(MessageTextBlock));

    private TextBlock txtHost;
    private Grid grid;
}
