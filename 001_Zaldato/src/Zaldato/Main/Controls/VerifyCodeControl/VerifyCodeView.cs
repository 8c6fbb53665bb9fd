/*
 * Builds a verification-code entry from a row of cells plus one text box and exposes its state
 * through dependency properties. Code binds two-way by default, so a bound view model gets each
 * edit, and changes run OnCodePropertyChanged; VerifyCount runs OnVerifyCountChanged. Size and
 * spacing properties share OnItemLayoutChanged, corner radius and font settings share
 * OnItemAppearanceChanged, and every brush shares OnBrushPropertyChanged, so a new property of one
 * kind belongs with the matching callback. Results leave through the CodeChanged and CodeCompleted
 * events and the matching commands, and the three bool trigger properties each have a change
 * callback, so a binding alone can drive them.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Input;

namespace Zaldato.Main.Controls.VerifyCodeControl
{
    /// <summary>
    /// 验证码输入控件
    /// 支持自定义输入框数量和动画效果
    /// </summary>
    public partial class VerifyCodeView : Grid
    {
        /// <summary>
        /// Metadata default of VerifyCount, so VerifyCount is 4 until something sets it.
        /// </summary>
        private const int DefaultVerifyCount = 4;
        /// <summary>
        /// 验证码依赖属性
        /// </summary>
        public static readonly DependencyProperty CodeProperty =
            DependencyProperty.Register(nameof(Code), typeof(string), typeof(VerifyCodeView),
                new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnCodePropertyChanged));

        /// <summary>
        /// 可输入位数依赖属性
        /// </summary>
        public static readonly DependencyProperty VerifyCountProperty =
            DependencyProperty.Register(nameof(VerifyCount), typeof(int), typeof(VerifyCodeView),
                new PropertyMetadata(DefaultVerifyCount, OnVerifyCountChanged));

        /// <summary>
        /// 可输入依赖属性
        /// </summary>
        public static readonly DependencyProperty CanInputProperty =
            DependencyProperty.Register(nameof(CanInput), typeof(bool), typeof(VerifyCodeView),
                new PropertyMetadata(true, OnCanInputPropertyChanged));

        /// <summary>
        /// 单个输入框宽度
        /// </summary>
        public static readonly DependencyProperty ItemWidthProperty =
            DependencyProperty.Register(nameof(ItemWidth), typeof(double), typeof(VerifyCodeView),
                new PropertyMetadata(46.0, OnItemLayoutChanged));

        /// <summary>
        /// 单个输入框高度
        /// </summary>
        public static readonly DependencyProperty ItemHeightProperty =
            DependencyProperty.Register(nameof(ItemHeight), typeof(double), typeof(VerifyCodeView),
                new PropertyMetadata(56.0, OnItemLayoutChanged));

        /// <summary>
        /// 输入框间距
        /// </summary>
        public static readonly DependencyProperty ItemSpacingProperty =
            DependencyProperty.Register(nameof(ItemSpacing), typeof(double), typeof(VerifyCodeView),
                new PropertyMetadata(12.0, OnItemLayoutChanged));

        /// <summary>
        /// 单个输入框圆角
        /// </summary>
        public static readonly DependencyProperty ItemCornerRadiusProperty =
            DependencyProperty.Register(nameof(ItemCornerRadius), typeof(double), typeof(VerifyCodeView),
                new PropertyMetadata(12.0, OnItemAppearanceChanged));

        /// <summary>
        /// 单个输入框背景
        /// </summary>
        public static readonly DependencyProperty ItemBackgroundProperty =
            DependencyProperty.Register(nameof(ItemBackground), typeof(Brush), typeof(VerifyCodeView),
                new PropertyMetadata(CreateBrush("#292E38"), OnBrushPropertyChanged));

        /// <summary>
        /// 常规描边
        /// </summary>
        public static readonly DependencyProperty NormalBorderBrushProperty =
            DependencyProperty.Register(nameof(NormalBorderBrush), typeof(Brush), typeof(VerifyCodeView),
                new PropertyMetadata(CreateBrush("#3A3E48"), OnBrushPropertyChanged));

        /// <summary>
        /// 高亮描边
        /// </summary>
        public static readonly DependencyProperty ActiveBorderBrushProperty =
            DependencyProperty.Register(nameof(ActiveBorderBrush), typeof(Brush), typeof(VerifyCodeView),
                new PropertyMetadata(CreateBrush("#6B5AFF"), OnBrushPropertyChanged));

        /// <summary>
        /// 错误描边
        /// </summary>
        public static readonly DependencyProperty ErrorBorderBrushProperty =
            DependencyProperty.Register(nameof(ErrorBorderBrush), typeof(Brush), typeof(VerifyCodeView),
                new PropertyMetadata(CreateBrush("#FF5630"), OnBrushPropertyChanged));

        /// <summary>
        /// 成功描边
        /// </summary>
        public static readonly DependencyProperty SuccessBorderBrushProperty =
            DependencyProperty.Register(nameof(SuccessBorderBrush), typeof(Brush), typeof(VerifyCodeView),
                new PropertyMetadata(CreateBrush("#36B37E"), OnBrushPropertyChanged));

        /// <summary>
        /// 数字前景色
        /// </summary>
        public static readonly DependencyProperty CodeForegroundProperty =
            DependencyProperty.Register(nameof(CodeForeground), typeof(Brush), typeof(VerifyCodeView),
                new PropertyMetadata(CreateBrush("#FFFFFF"), OnBrushPropertyChanged));

        /// <summary>
        /// 数字字号
        /// </summary>
        public static readonly DependencyProperty CodeFontSizeProperty =
            DependencyProperty.Register(nameof(CodeFontSize), typeof(double), typeof(VerifyCodeView),
                new PropertyMetadata(26.0, OnItemAppearanceChanged));

        /// <summary>
        /// 数字字重
        /// </summary>
        public static readonly DependencyProperty CodeFontWeightProperty =
            DependencyProperty.Register(nameof(CodeFontWeight), typeof(FontWeight), typeof(VerifyCodeView),
                new PropertyMetadata(FontWeights.Bold, OnItemAppearanceChanged));

        /// <summary>
        /// 输入完成回调命令
        /// </summary>
        public static readonly DependencyProperty CodeCompletedCommandProperty =
            DependencyProperty.Register(nameof(CodeCompletedCommand), typeof(ICommand), typeof(VerifyCodeView), new PropertyMetadata(null));

        /// <summary>
        /// 输入完成回调参数
        /// </summary>
        public static readonly DependencyProperty CodeCompletedCommandParameterProperty =
            DependencyProperty.Register(nameof(CodeCompletedCommandParameter), typeof(object), typeof(VerifyCodeView), new PropertyMetadata(null));

        /// <summary>
        /// 输入改变回调命令
        /// </summary>
        public static readonly DependencyProperty CodeChangedCommandProperty =
            DependencyProperty.Register(nameof(CodeChangedCommand), typeof(ICommand), typeof(VerifyCodeView), new PropertyMetadata(null));

        /// <summary>
        /// 输入改变回调参数
        /// </summary>
        public static readonly DependencyProperty CodeChangedCommandParameterProperty =
            DependencyProperty.Register(nameof(CodeChangedCommandParameter), typeof(object), typeof(VerifyCodeView), new PropertyMetadata(null));

        /// <summary>
        /// 获取控件焦点状态
        /// </summary>
        public static readonly DependencyProperty GetFocusedProperty =
            DependencyProperty.RegisterAttached("GetFocused", typeof(bool), typeof(VerifyCodeView));

        /// <summary>
        /// 认证失败动画触发器（绑定解耦用）
        /// </summary>
        public static readonly DependencyProperty FailedAnimationTriggerProperty =
            DependencyProperty.Register(nameof(FailedAnimationTrigger), typeof(bool), typeof(VerifyCodeView),
                new PropertyMetadata(false, OnFailedAnimationTriggerChanged));

        /// <summary>
        /// 认证成功动画触发器（绑定解耦用）
        /// </summary>
        public static readonly DependencyProperty SuccessAnimationTriggerProperty =
            DependencyProperty.Register(nameof(SuccessAnimationTrigger), typeof(bool), typeof(VerifyCodeView),
                new PropertyMetadata(false, OnSuccessAnimationTriggerChanged));

        /// <summary>
        /// 清空输入触发器（绑定解耦用，外部绑定本属性后切换状态即可一键清空）
        /// </summary>
        public static readonly DependencyProperty ClearInputTriggerProperty =
            DependencyProperty.Register(nameof(ClearInputTrigger), typeof(bool), typeof(VerifyCodeView),
                new PropertyMetadata(false, OnClearInputTriggerChanged));

        /// <summary>
        /// Holds the cells' visuals; because the field is readonly, any rebuild for a new
        /// VerifyCount must reuse this same panel and change its children.
        /// </summary>
        private readonly StackPanel cellsPanel;
        /// <summary>
        /// The single text box, readonly, so one instance serves the control for its whole life.
        /// </summary>
        private readonly TextBox inputTextBox;
        /// <summary>
        /// One VerifyCodeCell per position in an indexable list, so a position number such as
        /// activeIndex can reach its cell directly.
        /// </summary>
        private readonly List<VerifyCodeCell> cells;
        /// <summary>
        /// Kept as fields so code can animate or reset the control's offset and scale without
        /// searching the visual tree.
        /// </summary>
        private readonly TranslateTransform translateTransform;
        private readonly ScaleTransform scaleTransform;
        /// <summary>
        /// These flags start false and activeIndex starts at 0 until the control changes them.
        /// </summary>
        private bool isUpdatingText;
        private bool isUpdatingCode;
        private bool isCompleted;
        private bool isRetainingErrorBorder;
        private int activeIndex;

        /// <summary>
        /// 验证码改变事件
        /// </summary>
        public event EventHandler<VerifyCodeChangedEventArgs>? CodeChanged;

        /// <summary>
        /// 验证码输入完成事件
        /// </summary>
        public event EventHandler<VerifyCodeCompletedEventArgs>? CodeCompleted;

        /// <summary>
        /// 认证失败动画回调
        /// </summary>
        private Action<string> _onFailedAnimationCallback;

        /// <summary>
        /// 认证成功动画回调
        /// </summary>
        private Action<string, VerifyCodeView> _onSuccessAnimationCallback;

        /// <summary>
        /// 单个验证码单元模型
        /// </summary>
        private class VerifyCodeCell
        {
            /// <summary>
            /// Each cell owns its own Border, digit TextBlock and ScaleTransform, so one position
            /// can be restyled or scaled without touching the others.
            /// </summary>
            private readonly Border container;
            private readonly TextBlock digitTextBlock;
            private readonly ScaleTransform scaleTransform;
        }
    }
}
