/*
 * Navigation item from WPFUI that carries SVG icon data: a current SvgElement, active and idle
 * variants, and a fill brush, all exposed as dependency properties so templates and bindings can
 * switch between them.
 */
using Zaldato.Main.Helper;
using System.Windows;
using System.Windows.Media;
using Svg;
using WPFUI.Controls;

namespace Zaldato.Main.Controls.ImoNavigationControl
{
    public partial class ImoNavigationItem : NavigationItem
    {
        /// <summary>
        /// Registered with RegisterAttached but read and written here through the instance GetValue
        /// and SetValue; with no metadata, every one of the four properties defaults to null.
        /// </summary>
        public static readonly DependencyProperty SvgPathProperty =
           DependencyProperty.RegisterAttached(
               nameof(SvgPath),
               typeof(SvgElement),
               typeof(ImoNavigationItem));

        public static readonly DependencyProperty SvgFillBrushProperty =
          DependencyProperty.RegisterAttached(
              nameof(SvgFillBrush),
              typeof(Brush),
              typeof(ImoNavigationItem));

        public static readonly DependencyProperty ActiveSvgPathProperty =
           DependencyProperty.RegisterAttached(
               nameof(ActiveSvgPath),
               typeof(SvgElement),
               typeof(ImoNavigationItem));
        public static readonly DependencyProperty IdleSvgPathProperty =
            DependencyProperty.RegisterAttached(
               nameof(IdleSvgPath),
               typeof(SvgElement),
               typeof(ImoNavigationItem));

        public SvgElement SvgPath
        {
            get { return (SvgElement)GetValue(SvgPathProperty); }
            set { SetValue(SvgPathProperty, value); }
        }

        public Brush SvgFillBrush
        {
            get { return (Brush)GetValue(SvgFillBrushProperty); }
            set { SetValue(SvgFillBrushProperty, value); }
        }

        public SvgElement ActiveSvgPath
        {
            get { return (SvgElement)GetValue(ActiveSvgPathProperty); }
            set { SetValue(ActiveSvgPathProperty, value); }
        }

        public SvgElement IdleSvgPath
        {
            get { return (SvgElement)GetValue(IdleSvgPathProperty); }
            set { SetValue(IdleSvgPathProperty, value); }
        }
    }
}
