/*
 * Defines a WPF content control for one menu entry, with its data held in dependency properties so
 * it can be bound or styled: display text, a collection of child items, flags for a split line, a
 * next-menu marker and a tip point, a hosted custom control, and a config model carrying a control
 * template. The CLR properties only wrap GetValue and SetValue, so bindings, styles and XAML that
 * set the dependency property skip these setters. A bubbling Click routed event lets an ancestor
 * element handle clicks raised on any item beneath it.
 */
using Zaldato.Main.Controls.ImoMenuControl.Attributes;
using Zaldato.Main.Controls.ImoMenuControl.Enums;
using System;
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Svg;

namespace Zaldato.Main.Controls.ImoMenuControl
{
    public partial class ImoMenuItem : ContentControl
    {
        public partial class MenuItemConfigModel : DependencyObject
        {
            private MenuItemTypeEnum _menuItemType;
            private ICommand _clickCommand;
            private Uri _iconUri;
            /// <summary>
            /// Registered on the nested config model, which derives from DependencyObject, so each
            /// configuration can carry its own template. No metadata is given, so the template is
            /// null until one is set.
            /// </summary>
            public static readonly DependencyProperty MenuItemTemplateProperty =
                DependencyProperty.Register(nameof(MenuItemTemplate), typeof(ControlTemplate), typeof(MenuItemConfigModel));

            public ControlTemplate MenuItemTemplate
            {
                get { return (ControlTemplate)GetValue(MenuItemTemplateProperty); }
                set { SetValue(MenuItemTemplateProperty, value); }
            }
        }
        /// <summary>
        /// 菜单项配置字典
        /// </summary>
        private static readonly ReadOnlyDictionary<MenuItemTypeEnum, MenuItemConfigModel> MenuItemConfigDic;
        #region properties
        /// <summary>
        /// The property is registered under the name ConfigModel, not the field's name, so bindings
        /// and XAML must refer to ConfigModel.
        /// </summary>
        public static readonly DependencyProperty ConfigProperty =
            DependencyProperty.Register(nameof(ConfigModel), typeof(MenuItemConfigModel), typeof(ImoMenuItem));
        public static readonly DependencyProperty MenuItemsProperty =
            DependencyProperty.Register(nameof(MenuItems), typeof(ObservableCollection<ImoMenuItem>), typeof(ImoMenuItem), new PropertyMetadata(new ObservableCollection<ImoMenuItem>()));
        /// <summary>
        /// Defaults to an empty string, so an item whose Text was never set reads as "" and not
        /// null.
        /// </summary>
        public static readonly DependencyProperty TextProperty =
          DependencyProperty.Register(nameof(Text), typeof(string), typeof(ImoMenuItem), new PropertyMetadata(""));
        /// <summary>
        /// SpliteLine, ShowNextMenu and ShowTipPoint register no metadata, so each defaults to
        /// false.
        /// </summary>
        public static readonly DependencyProperty SpliteLineProperty =
          DependencyProperty.Register(nameof(SpliteLine), typeof(bool), typeof(ImoMenuItem));
        public static readonly DependencyProperty ShowNextMenuProperty =
         DependencyProperty.Register(nameof(ShowNextMenu), typeof(bool), typeof(ImoMenuItem));
        public static readonly DependencyProperty ShowTipPointProperty =
         DependencyProperty.Register(nameof(ShowTipPoint), typeof(bool), typeof(ImoMenuItem));
       

        /// <summary>
        /// No default is given, so null means no custom control is hosted.
        /// </summary>
        public static readonly DependencyProperty CustomControlProperty =
          DependencyProperty.Register(nameof(CustomControl), typeof(Control), typeof(ImoMenuItem));

        /// <summary>
        /// With Bubble routing, the event travels from the item that raises it up through its
        /// ancestors, so one handler on a parent can serve all of its items.
        /// </summary>
        public static readonly RoutedEvent ClickEvent =
           EventManager.RegisterRoutedEvent(nameof(Click), RoutingStrategy.Bubble,
               typeof(RoutedEventHandler), typeof(ImoMenu));

        public MenuItemConfigModel ConfigModel
        {
            get { return (MenuItemConfigModel)GetValue(ConfigProperty); }
            set { SetValue(ConfigProperty, value); }
        }

        /// <summary>
        /// Adding or removing items raises collection notifications, while assigning a whole new
        /// collection goes through SetValue and raises a property change.
        /// </summary>
        public ObservableCollection<ImoMenuItem> MenuItems
        {
            get { return (ObservableCollection<ImoMenuItem>)GetValue(MenuItemsProperty); }
            set { SetValue(MenuItemsProperty, value); }
        }

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public bool SpliteLine
        {
            get { return (bool)GetValue(SpliteLineProperty); }
            set { SetValue(SpliteLineProperty, value); }
        }

        public bool ShowNextMenu
        {
            get { return (bool)GetValue(ShowNextMenuProperty); }
            set { SetValue(ShowNextMenuProperty, value); }
        }

        public bool ShowTipPoint
        {
            get { return (bool)GetValue(ShowTipPointProperty); }
            set { SetValue(ShowTipPointProperty, value); }
        }

        public Control CustomControl
        {
            get { return (Control)GetValue(CustomControlProperty); }
            set { SetValue(CustomControlProperty, value); }
        }

        /// <summary>
        /// Handlers are stored in the element's routed event store, not in a delegate field, so
        /// handlers attached in code and in XAML both receive the bubbling ClickEvent.
        /// </summary>
        public event RoutedEventHandler Click
        {
            add { AddHandler(ClickEvent, value); }
            remove { RemoveHandler(ClickEvent, value); }
        }
        #endregion

        private MenuItemTypeEnum menuType;

    }
}
