/*
 * Developer window for previewing a button. Its look is held in dependency properties on the
 * window itself, so its XAML can bind a sample button to them. The defaults give a filled button
 * with the icon on the left, 14 padding left and right, height 24, font size 12, corner radius 16
 * and 8 between icon and text. Only the Filled panel starts Visible, while Tonal, Outline and
 * Borderless start Collapsed. The string fields hold the current size, style and icon choices,
 * starting at L, Filled and IconOnly.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Imo.CommonControls;
using LanguageConstants = Imo.CommonHelper.IMOResources.LanguageConstants;
using LanguageManager = Imo.CommonHelper.IMOResources.LanguageManager;

namespace Zaldato.Main.Views.DevTools;

/// <summary>
/// DevToolButtonPreviewWindow.xaml 的交互逻辑
/// </summary>
public partial class DevToolButtonPreviewWindow : Window
{
    /// <summary>
    /// Pack URI of a sample icon in Imo.CommonAssets; PreviewIcon has no default, so it stays null
    /// until it is set.
    /// </summary>
    private const string ButtonIconUri = "pack://application:,,,/Imo.CommonAssets;component/Svgs/$Icon_action_collect_outlined.svg";
    private string selectedSize = "L";
    /// <summary>
    /// Starts as Filled, which matches the one style panel that is visible by default.
    /// </summary>
    private string selectedStyle = "Filled";
    private string selectedIcon = "IconOnly";
    /// <summary>
    /// False until the window marks itself initialized.
    /// </summary>
    private bool isInitialized;

    /// <summary>
    /// Thickness takes left, top, right, bottom, so this is 14 on each side and 0 above and below.
    /// </summary>
    public static readonly DependencyProperty PreviewPaddingProperty = DependencyProperty.Register(
        nameof(PreviewPadding), typeof(Thickness), typeof(DevToolButtonPreviewWindow), new PropertyMetadata(new Thickness(14, 0, 14, 0)));

    /// <summary>
    /// The default must be the double 24.0; an int 24 would fail registration because a metadata
    /// default has to match the property type.
    /// </summary>
    public static readonly DependencyProperty PreviewHeightProperty = DependencyProperty.Register(
        nameof(PreviewHeight), typeof(double), typeof(DevToolButtonPreviewWindow), new PropertyMetadata(24.0));

    public static readonly DependencyProperty PreviewFontSizeProperty = DependencyProperty.Register(
        nameof(PreviewFontSize), typeof(double), typeof(DevToolButtonPreviewWindow), new PropertyMetadata(12.0));

    /// <summary>
    /// One value sets all four corners to 16.
    /// </summary>
    public static readonly DependencyProperty PreviewCornerRadiusProperty = DependencyProperty.Register(
        nameof(PreviewCornerRadius), typeof(CornerRadius), typeof(DevToolButtonPreviewWindow), new PropertyMetadata(new CornerRadius(16)));

    public static readonly DependencyProperty PreviewIconTextSpacingProperty = DependencyProperty.Register(
        nameof(PreviewIconTextSpacing), typeof(double), typeof(DevToolButtonPreviewWindow), new PropertyMetadata(8.0));

    /// <summary>
    /// No metadata, so the icon reads null until set.
    /// </summary>
    public static readonly DependencyProperty PreviewIconProperty = DependencyProperty.Register(
        nameof(PreviewIcon), typeof(Uri), typeof(DevToolButtonPreviewWindow));

    /// <summary>
    /// Left is the starting icon position.
    /// </summary>
    public static readonly DependencyProperty PreviewIconPositionProperty = DependencyProperty.Register(
        nameof(PreviewIconPosition), typeof(ImoButtonIconPosition), typeof(DevToolButtonPreviewWindow), new PropertyMetadata(ImoButtonIconPosition.Left));

    /// <summary>
    /// True, so the sample starts enabled.
    /// </summary>
    public static readonly DependencyProperty PreviewIsEnabledProperty = DependencyProperty.Register(
        nameof(PreviewIsEnabled), typeof(bool), typeof(DevToolButtonPreviewWindow), new PropertyMetadata(true));

    public static readonly DependencyProperty IsFilledVisibleProperty = DependencyProperty.Register(
        nameof(IsFilledVisible), typeof(Visibility), typeof(DevToolButtonPreviewWindow), new PropertyMetadata(Visibility.Visible));

    /// <summary>
    /// Collapsed also frees the panel's layout space, unlike Hidden.
    /// </summary>
    public static readonly DependencyProperty IsTonalVisibleProperty = DependencyProperty.Register(
        nameof(IsTonalVisible), typeof(Visibility), typeof(DevToolButtonPreviewWindow), new PropertyMetadata(Visibility.Collapsed));

    public static readonly DependencyProperty IsOutlineVisibleProperty = DependencyProperty.Register(
        nameof(IsOutlineVisible), typeof(Visibility), typeof(DevToolButtonPreviewWindow), new PropertyMetadata(Visibility.Collapsed));

    public static readonly DependencyProperty IsBorderlessVisibleProperty = DependencyProperty.Register(
        nameof(IsBorderlessVisible), typeof(Visibility), typeof(DevToolButtonPreviewWindow), new PropertyMetadata(Visibility.Collapsed));

    public DevToolButtonPreviewWindow()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Wrappers only forward to GetValue and SetValue; bindings and XAML use the property system
    /// directly, so logic added inside a wrapper would not run for them.
    /// </summary>
    public Thickness PreviewPadding
    {
        get { return (Thickness)GetValue(PreviewPaddingProperty); }
        set { SetValue(PreviewPaddingProperty, value); }
    }

    public double PreviewHeight
    {
        get { return (double)GetValue(PreviewHeightProperty); }
        set { SetValue(PreviewHeightProperty, value); }
    }

    public double PreviewFontSize
    {
        get { return (double)GetValue(PreviewFontSizeProperty); }
        set { SetValue(PreviewFontSizeProperty, value); }
    }

    public CornerRadius PreviewCornerRadius
    {
        get { return (CornerRadius)GetValue(PreviewCornerRadiusProperty); }
        set { SetValue(PreviewCornerRadiusProperty, value); }
    }

    public double PreviewIconTextSpacing
    {
        get { return (double)GetValue(PreviewIconTextSpacingProperty); }
        set { SetValue(PreviewIconTextSpacingProperty, value); }
    }

    public Uri PreviewIcon
    {
        get { return (Uri)GetValue(PreviewIconProperty); }
        set { SetValue(PreviewIconProperty, value); }
    }

    public ImoButtonIconPosition PreviewIconPosition
    {
        get { return (ImoButtonIconPosition)GetValue(PreviewIconPositionProperty); }
        set { SetValue(PreviewIconPositionProperty, value); }
    }

    public bool PreviewIsEnabled
    {
        get { return (bool)GetValue(PreviewIsEnabledProperty); }
        set { SetValue(PreviewIsEnabledProperty, value); }
    }

    public Visibility IsFilledVisible
    {
        get { return (Visibility)GetValue(IsFilledVisibleProperty); }
        set { SetValue(IsFilledVisibleProperty, value); }
    }

    public Visibility IsTonalVisible
    {
        get { return (Visibility)GetValue(IsTonalVisibleProperty); }
        set { SetValue(IsTonalVisibleProperty, value); }
    }

    public Visibility IsOutlineVisible
    {
        get { return (Visibility)GetValue(IsOutlineVisibleProperty); }
        set { SetValue(IsOutlineVisibleProperty, value); }
    }

    public Visibility IsBorderlessVisible
    {
        get { return (Visibility)GetValue(IsBorderlessVisibleProperty); }
        set { SetValue(IsBorderlessVisibleProperty, value); }
    }
}
