/*
 * Developer window for previewing dialog variants. The type, action direction, title, body, icon,
 * illustration, custom-area flag, disabled-actions flag and normal-dialog flag are dependency
 * properties on the window, ready for its XAML to bind. Title and body default to placeholder text
 * read from LanguageManager when the type initializes, so they keep the language current at that
 * moment. The private fields track the current picks—type, direction, up to three action styles
 * and the action count—plus an observable list of ImoDialogAction items and a lock object.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Imo.CommonControls;
using LanguageConstants = Imo.CommonHelper.IMOResources.LanguageConstants;
using LanguageManager = Imo.CommonHelper.IMOResources.LanguageManager;

namespace Zaldato.Main.Views.DevTools;

/// <summary>
/// DevToolDialogPreviewWindow.xaml 的交互逻辑
/// </summary>
public partial class DevToolDialogPreviewWindow : Window
{
    /// <summary>
    /// Pack URIs of the sample icon, illustration and media image in Imo.CommonAssets.
    /// </summary>
    private const string IconUri = "pack://application:,,,/Imo.CommonAssets;component/Svgs/$Icon_action_delete_outlined.svg";
    private const string IllustrationUri = "pack://application:,,,/Imo.CommonAssets;component/Images/DialogPrevie_Illustration.png";
    private const string MediaImagePath = "pack://application:,,,/Imo.CommonAssets;component/Images/DialogPrevie_media.png";
    /// <summary>
    /// Matches the PreviewDialogType default of ImoDialogType.BasicDialog.
    /// </summary>
    private string selectedType = "BasicDialog";
    /// <summary>
    /// nameof gives the text Horizontal, the same string PreviewActionDirection starts with, so
    /// field and property agree at start.
    /// </summary>
    private string selectedDirection = nameof(ImoActionButtonDirection.Horizontal);
    /// <summary>
    /// Three style slots: the first two are Filled and the third is null, while selectedAmount
    /// starts at 1.
    /// </summary>
    private readonly string[] selectedActionStyles = { "Filled", "Filled", null };
    private int selectedAmount = 1;
    /// <summary>
    /// False until the window marks itself initialized.
    /// </summary>
    private bool initialized;
    /// <summary>
    /// ObservableCollection raises change notifications, so a bound list follows every add and
    /// remove; readonly, so this one instance is kept.
    /// </summary>
    private readonly ObservableCollection<ImoDialogAction> previewActions;
    /// <summary>
    /// Readonly, so every lock on it uses the same instance.
    /// </summary>
    private readonly object syncRoot;
    
    /// <summary>
    /// Preview dialog type.
    /// </summary>
    public static readonly DependencyProperty PreviewDialogTypeProperty = DependencyProperty.Register(
        nameof(PreviewDialogType), typeof(ImoDialogType), typeof(DevToolDialogPreviewWindow), new PropertyMetadata(ImoDialogType.BasicDialog));

    /// <summary>
    /// Preview action direction.
    /// </summary>
    public static readonly DependencyProperty PreviewActionDirectionProperty = DependencyProperty.Register(
        nameof(PreviewActionDirection), typeof(string), typeof(DevToolDialogPreviewWindow), new PropertyMetadata(nameof(ImoActionButtonDirection.Horizontal)));

    /// <summary>
    /// Preview title.
    /// </summary>
    public static readonly DependencyProperty PreviewTitleProperty = DependencyProperty.Register(
        nameof(PreviewTitle), typeof(string), typeof(DevToolDialogPreviewWindow), new PropertyMetadata(LanguageManager.GetValueByKey(LanguageConstants.DialogTitlePlaceholder)));

    /// <summary>
    /// Preview body.
    /// </summary>
    public static readonly DependencyProperty PreviewBodyProperty = DependencyProperty.Register(
        nameof(PreviewBody), typeof(string), typeof(DevToolDialogPreviewWindow), new PropertyMetadata(LanguageManager.GetValueByKey(LanguageConstants.DialogBodyPlaceholder)));

    /// <summary>
    /// Preview leading icon.
    /// </summary>
    public static readonly DependencyProperty PreviewIconProperty = DependencyProperty.Register(
        nameof(PreviewIcon), typeof(Uri), typeof(DevToolDialogPreviewWindow));

    /// <summary>
    /// Preview illustration.
    /// </summary>
    public static readonly DependencyProperty PreviewImageProperty = DependencyProperty.Register(
        nameof(PreviewImage), typeof(ImageSource), typeof(DevToolDialogPreviewWindow));

    /// <summary>
    /// Whether to show illustration custom area.
    /// </summary>
    public static readonly DependencyProperty PreviewShowCustomAreaProperty = DependencyProperty.Register(
        nameof(PreviewShowCustomArea), typeof(bool), typeof(DevToolDialogPreviewWindow));

    /// <summary>
    /// Whether all action buttons are disabled.
    /// </summary>
    public static readonly DependencyProperty PreviewActionsDisabledProperty = DependencyProperty.Register(
        nameof(PreviewActionsDisabled), typeof(bool), typeof(DevToolDialogPreviewWindow));

    /// <summary>
    /// Whether normal dialog type is selected.
    /// </summary>
    public static readonly DependencyProperty PreviewNormalDialogProperty = DependencyProperty.Register(
        nameof(PreviewNormalDialog), typeof(bool), typeof(DevToolDialogPreviewWindow), new PropertyMetadata(true));

    public DevToolDialogPreviewWindow()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Wrappers only forward to the property system; bindings bypass them.
    /// </summary>
    public ImoDialogType PreviewDialogType
    {
        get { return (ImoDialogType)GetValue(PreviewDialogTypeProperty); }
        set { SetValue(PreviewDialogTypeProperty, value); }
    }

    /// <summary>
    /// Typed as string, holding the name of an ImoActionButtonDirection member rather than the enum
    /// value.
    /// </summary>
    public string PreviewActionDirection
    {
        get { return (string)GetValue(PreviewActionDirectionProperty); }
        set { SetValue(PreviewActionDirectionProperty, value); }
    }

    /// <summary>
    /// The default comes from DialogTitlePlaceholder.
    /// </summary>
    public string PreviewTitle
    {
        get { return (string)GetValue(PreviewTitleProperty); }
        set { SetValue(PreviewTitleProperty, value); }
    }

    public string PreviewBody
    {
        get { return (string)GetValue(PreviewBodyProperty); }
        set { SetValue(PreviewBodyProperty, value); }
    }

    public Uri PreviewIcon
    {
        get { return (Uri)GetValue(PreviewIconProperty); }
        set { SetValue(PreviewIconProperty, value); }
    }

    public ImageSource PreviewImage
    {
        get { return (ImageSource)GetValue(PreviewImageProperty); }
        set { SetValue(PreviewImageProperty, value); }
    }

    public bool PreviewShowCustomArea
    {
        get { return (bool)GetValue(PreviewShowCustomAreaProperty); }
        set { SetValue(PreviewShowCustomAreaProperty, value); }
    }

    public bool PreviewActionsDisabled
    {
        get { return (bool)GetValue(PreviewActionsDisabledProperty); }
        set { SetValue(PreviewActionsDisabledProperty, value); }
    }

    /// <summary>
    /// Defaults to true, in step with the BasicDialog default type.
    /// </summary>
    public bool PreviewNormalDialog
    {
        get { return (bool)GetValue(PreviewNormalDialogProperty); }
        set { SetValue(PreviewNormalDialogProperty, value); }
    }
}
