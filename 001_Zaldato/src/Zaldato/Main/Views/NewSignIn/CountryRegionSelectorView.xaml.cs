/*
 * A user control for picking a country or region. It exposes its settings as dependency
 * properties, and their change callbacks re-raise INotifyPropertyChanged so plain property-change
 * listeners also see updates. It creates and owns its own view model, and when that view model
 * asks to close, the request is forwarded to whatever ICommand is bound to CloseCommand. It can
 * also move keyboard focus into the search box each time it loads.
 */
#nullable enable

using System.Collections;
using System.ComponentModel;
using System.Windows.Controls;
using System.Windows;
using Zaldato.Main.ViewModels.NewSignIn;
using Zaldato.Main.Notifications;
using System.Windows.Input;

namespace Zaldato.Main.Views.NewSignIn
{
    /// <summary>
    /// CountryRegionSelectorView.xaml 的交互逻辑
    /// </summary>
    public partial class CountryRegionSelectorView : UserControl, INotifyPropertyChanged
    {
        public CountryRegionSelectorView()
        {
            // This creates the named XAML elements, such as searchTextBox, that the Loaded handler
            // below relies on.
            InitializeComponent();

            // The initializer wires RequestCloseCallback before the view model can raise any
            // request, so its close requests always reach OnCloseRequested.
            viewModel = new CountryRegionSelectorViewModel()
            {
                RequestCloseCallback = OnCloseRequested
            };

            // The handler is attached only if FocusSearchOnLoaded is true when the constructor
            // runs, and the default is true. WPF raises Loaded each time the control enters a
            // loaded tree, so focus returns to the search box on every re-show.
            if (FocusSearchOnLoaded)
                Loaded += (sender, e) => searchTextBox.Focus();
        }

        #region UserControl.IsFocused (Inherited)

        /// <summary>
        /// Attached-property setter in WPF's Set+name form. It accepts only this control type, not
        /// any DependencyObject.
        /// </summary>
        public static void SetGetFocused(CountryRegionSelectorView instance, UIElement value)
        {
            instance.SetValue(GetFocusedProperty, value);
        }

        /// <summary>
        /// Getter counterpart. The cast returns null while nothing has been set, because the
        /// default is null.
        /// </summary>
        public static UIElement GetGetFocused(CountryRegionSelectorView instance)
        {
            return (UIElement)instance.GetValue(GetFocusedProperty);
        }

        #endregion

        #region Class Members

        private readonly CountryRegionSelectorViewModel viewModel;

        /// <summary>
        /// The null! only quiets nullable analysis. The field really is null until something
        /// assigns it.
        /// </summary>
        private ScrollViewer countryListScrollViewer = null!;

        #endregion

        #region Dependency Property

        /// <summary>
        /// The change callback raises PropertyChanged under the CLR name, so both
        /// dependency-property bindings and INotifyPropertyChanged listeners see new values.
        /// SearchWatermark and EmptyResultText follow the same pattern.
        /// </summary>
        public static readonly DependencyProperty TitleProperty
            = DependencyProperty
                .Register(nameof(Title),
                          typeof(string),
                          typeof(CountryRegionSelectorView),
                          new PropertyMetadata(defaultValue: null!,
                                               (d, e) => (d as CountryRegionSelectorView)!.NotifyPropertyChanged(nameof(Title))));

        public static readonly DependencyProperty SearchWatermarkProperty
            = DependencyProperty
                .Register(nameof(SearchWatermark),
                          typeof(string),
                          typeof(CountryRegionSelectorView),
                          new PropertyMetadata(defaultValue: null!,
                                               (d, e) => (d as CountryRegionSelectorView)!.NotifyPropertyChanged(nameof(SearchWatermark))));

        public static readonly DependencyProperty EmptyResultTextProperty
            = DependencyProperty
                .Register(nameof(EmptyResultText),
                          typeof(string),
                          typeof(CountryRegionSelectorView),
                          new PropertyMetadata(defaultValue: null!,
                                               (d, e) => (d as CountryRegionSelectorView)!.NotifyPropertyChanged(nameof(EmptyResultText))));

        /// <summary>
        /// Typed as IEnumerable, so any collection can be bound. Changes go through
        /// OnItemsSourceChanged.
        /// </summary>
        public static readonly DependencyProperty ItemsSourceProperty
            = DependencyProperty
                .Register(nameof(ItemsSource),
                          typeof(System.Collections.IEnumerable),
                          typeof(CountryRegionSelectorView),
                          new FrameworkPropertyMetadata(defaultValue: null!,
                                                        (d, e) => (d as CountryRegionSelectorView)!.OnItemsSourceChanged()));

        /// <summary>
        /// Defaults to null, meaning no selection. Each change is re-announced through
        /// OnSelectedCountryChanged.
        /// </summary>
        public static readonly DependencyProperty SelectedCountryProperty
            = DependencyProperty
                .Register(nameof(SelectedCountry),
                          typeof(CountryRegion),
                          typeof(CountryRegionSelectorView),
                          new FrameworkPropertyMetadata(defaultValue: null!,
                                                        (d, e) => (d as CountryRegionSelectorView)!.OnSelectedCountryChanged()));

        public static readonly DependencyProperty CloseCommandProperty
            = DependencyProperty
                .Register(nameof(CloseCommand),
                          typeof(ICommand),
                          typeof(CountryRegionSelectorView),
                          new FrameworkPropertyMetadata(defaultValue: null!,
                                                        (d, e) => (d as CountryRegionSelectorView)!.OnCloseCommandChanged()));

        /// <summary>
        /// There is no change callback, so setting this after construction neither attaches nor
        /// removes the Loaded focus handler, and raises no PropertyChanged.
        /// </summary>
        public static readonly DependencyProperty FocusSearchOnLoadedProperty
            = DependencyProperty
                .Register(nameof(FocusSearchOnLoaded),
                          typeof(bool),
                          typeof(CountryRegionSelectorView),
                          new PropertyMetadata(defaultValue: true));

        /// <summary>
        /// Registered as an attached property named "GetFocused", holding a UIElement with a null
        /// default.
        /// </summary>
        public static readonly DependencyProperty GetFocusedProperty
            = DependencyProperty.RegisterAttached(
                "GetFocused",
                typeof(UIElement),
                typeof(CountryRegionSelectorView),
                new UIPropertyMetadata(null));

        #endregion

        #region Properties

        /// <summary>
        /// XAML and bindings call SetValue directly and skip these CLR wrappers, so logic placed in
        /// the getters or setters would not run for them.
        /// </summary>
        public string? Title
        {
            get { return (string?)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        public string? SearchWatermark
        {
            get { return (string?)GetValue(SearchWatermarkProperty); }
            set { SetValue(SearchWatermarkProperty, value); }
        }

        public string? EmptyResultText
        {
            get { return (string?)GetValue(EmptyResultTextProperty); }
            set { SetValue(EmptyResultTextProperty, value); }
        }

        public IEnumerable? ItemsSource
        {
            get { return (IEnumerable?)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        public CountryRegion? SelectedCountry
        {
            get { return (CountryRegion?)GetValue(SelectedCountryProperty); }
            set { SetValue(SelectedCountryProperty, value); }
        }

        public ICommand? CloseCommand
        {
            get { return (ICommand?)GetValue(CloseCommandProperty); }
            set { SetValue(CloseCommandProperty, value); }
        }

        public bool FocusSearchOnLoaded
        {
            // Unboxing cannot meet null here, because the property is a bool with a default of
            // true.
            get { return (bool)GetValue(FocusSearchOnLoadedProperty); }
            set { SetValue(FocusSearchOnLoadedProperty, value); }
        }

        #endregion

        #region Property Changed

        public event PropertyChangedEventHandler? PropertyChanged;

        private void NotifyPropertyChanged(string propertyName)
        {
            // With no subscribers, the null-conditional call makes this a no-op.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private void OnItemsSourceChanged()
        {
            NotifyPropertyChanged(nameof(ItemsSource));
        }

        private void OnSelectedCountryChanged()
        {
            NotifyPropertyChanged(nameof(SelectedCountry));
        }

        private void OnCloseCommandChanged()
        {
            NotifyPropertyChanged(nameof(CloseCommand));
        }

        /// <summary>
        /// The view model asked to close; the bound CloseCommand does the closing.
        /// </summary>
        private void OnCloseRequested()
        {
            // If no command is bound, or CanExecute returns false, the close request is silently
            // dropped. Null is passed as the command parameter.
            if (CloseCommand != null && CloseCommand.CanExecute(null))
                CloseCommand.Execute(null);
        }

        #endregion

        /// <summary>
        /// The explicit values 0 to 2 run from never scrolling, to scrolling only when the selected
        /// item is partly hidden, to always scrolling to the top.
        /// </summary>
        private enum SelectionScrollPolicy
        {
            /// <summary>
            /// 不滚动 ListBox
            /// </summary>
            SelectedOnly = 0,

            /// <summary>
            /// 仅在选定列表项没有位于滚动视图顶端（部分不可见）时滚动
            /// </summary>
            SelectedOrTop = 1,

            /// <summary>
            /// 始终将 ListBox 滚动到顶端
            /// </summary>
            TopOnly = 2,
        }
    }
}
