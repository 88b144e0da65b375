/*
 * Extends the WPF Button so that it sets its own padding, font, cursor and per-style colours in
 * code. It animates its background colour on mouse enter, leave and press, and briefly shrinks
 * around the click point. A change to ButtonStyle runs OnButtonStyleChanged, then
 * ApplyButtonStyle, then SetDefaultHoverColors, which shares the _defaultHoverColor and
 * _defaultPressedColor fields to tell code-chosen colours from caller-chosen ones. A change to
 * IsLoading runs UpdateLoadingState, which disables the button so every mouse handler's IsEnabled
 * check stops the animations. Elevation levels are handed to ModernControlExtensions.SetElevation
 * as hover, press and leave occur.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace Velnelor.Desktop.Win.UI.Controls
{
    /// <summary>
    /// Modern Material Design-inspired button control with smooth animations and state feedback
    /// </summary>
    public class ModernButton : System.Windows.Controls.Button
    {
        #region Dependency Properties

        public static readonly DependencyProperty IconProperty =
            DependencyProperty.Register(nameof(Icon), typeof(object), typeof(ModernButton));

        public static readonly DependencyProperty IconPlacementProperty =
            DependencyProperty.Register(nameof(IconPlacement), typeof(IconPlacement), typeof(ModernButton),
                new PropertyMetadata(IconPlacement.Left));

        /// <summary>
        /// WPF runs OnButtonStyleChanged only when the value actually changes, so the default
        /// Filled never triggers it; the constructor applies it instead.
        /// </summary>
        public static readonly DependencyProperty ButtonStyleProperty =
            DependencyProperty.Register(nameof(ButtonStyle), typeof(ModernButtonStyle), typeof(ModernButton),
                new PropertyMetadata(ModernButtonStyle.Filled, OnButtonStyleChanged));

        public static readonly DependencyProperty CornerRadiusProperty =
            DependencyProperty.Register(nameof(CornerRadius), typeof(CornerRadius), typeof(ModernButton),
                new PropertyMetadata(new CornerRadius(4)));

        /// <summary>
        /// Base level handed to SetElevation. For Filled buttons, hover passes Elevation + 1 and
        /// press passes Elevation − 1, floored at 0. With the default 2 that gives 3 on hover, 1 on
        /// press and 2 on leave.
        /// </summary>
        public static readonly DependencyProperty ElevationProperty =
            DependencyProperty.Register(nameof(Elevation), typeof(int), typeof(ModernButton),
                new PropertyMetadata(2));

        /// <summary>
        /// Filled in by SetDefaultHoverColors when left null. The hover and press animations cast
        /// it to SolidColorBrush, so other brush types cannot be used here.
        /// </summary>
        public static readonly DependencyProperty HoverColorProperty =
            DependencyProperty.Register(nameof(HoverColor), typeof(Brush), typeof(ModernButton));

        public static readonly DependencyProperty PressedColorProperty =
            DependencyProperty.Register(nameof(PressedColor), typeof(Brush), typeof(ModernButton));

        /// <summary>
        /// The callback runs only on a real change, so setting true twice calls UpdateLoadingState
        /// once.
        /// </summary>
        public static readonly DependencyProperty IsLoadingProperty =
            DependencyProperty.Register(nameof(IsLoading), typeof(bool), typeof(ModernButton),
                new PropertyMetadata(false, OnIsLoadingChanged));

        /// <summary>
        /// Copied into Content when loading starts; defaults to a plain string.
        /// </summary>
        public static readonly DependencyProperty LoadingContentProperty =
            DependencyProperty.Register(nameof(LoadingContent), typeof(object), typeof(ModernButton),
                new PropertyMetadata("Loading..."));

        #endregion

        #region Properties

        public object Icon
        {
            get => GetValue(IconProperty);
            set => SetValue(IconProperty, value);
        }

        public IconPlacement IconPlacement
        {
            get => (IconPlacement)GetValue(IconPlacementProperty);
            set => SetValue(IconPlacementProperty, value);
        }

        public ModernButtonStyle ButtonStyle
        {
            get => (ModernButtonStyle)GetValue(ButtonStyleProperty);
            set => SetValue(ButtonStyleProperty, value);
        }

        public CornerRadius CornerRadius
        {
            get => (CornerRadius)GetValue(CornerRadiusProperty);
            set => SetValue(CornerRadiusProperty, value);
        }

        public int Elevation
        {
            get => (int)GetValue(ElevationProperty);
            set => SetValue(ElevationProperty, value);
        }

        public Brush HoverColor
        {
            get => (Brush)GetValue(HoverColorProperty);
            set => SetValue(HoverColorProperty, value);
        }

        public Brush PressedColor
        {
            get => (Brush)GetValue(PressedColorProperty);
            set => SetValue(PressedColorProperty, value);
        }

        public bool IsLoading
        {
            get => (bool)GetValue(IsLoadingProperty);
            set => SetValue(IsLoadingProperty, value);
        }

        public object LoadingContent
        {
            get => GetValue(LoadingContentProperty);
            set => SetValue(LoadingContentProperty, value);
        }

        #endregion

        /// <summary>
        /// These hold the brushes that SetDefaultHoverColors itself assigned, so a later style
        /// change can recognise and replace them while keeping any brush set by a caller.
        /// </summary>
        private Brush _defaultHoverColor;
        private Brush _defaultPressedColor;

        static ModernButton()
        {
            // Points WPF's theme lookup at a style keyed by the ModernButton type instead of the
            // Button style.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ModernButton),
                new FrameworkPropertyMetadata(typeof(ModernButton)));
        }

        public ModernButton()
        {
            // Handlers are attached before styling; ApplyDefaultStyle also fills HoverColor and
            // PressedColor, which the handlers read.
            SetupEventHandlers();
            ApplyDefaultStyle();
        }

        private void SetupEventHandlers()
        {
            // Mouse enter/leave
            MouseEnter += OnMouseEnter;
            MouseLeave += OnMouseLeave;

            // Mouse down/up for ripple effect
            PreviewMouseLeftButtonDown += OnPreviewMouseLeftButtonDown;
            PreviewMouseLeftButtonUp += OnPreviewMouseLeftButtonUp;
        }

        private void OnMouseEnter(object sender, RoutedEventArgs e)
        {
            // Hover is suppressed while loading; UpdateLoadingState also clears IsEnabled, so
            // either check blocks it.
            if (IsEnabled && !IsLoading)
            {
                AnimateToHoverState();
            }
        }

        private void OnMouseLeave(object sender, RoutedEventArgs e)
        {
            if (IsEnabled)
            {
                AnimateToNormalState();
            }
        }

        /// <summary>
        /// The tunnelling Preview event is used because Button marks the bubbling
        /// MouseLeftButtonDown as handled, so an ordinary handler would not run.
        /// </summary>
        private void OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (IsEnabled && !IsLoading)
            {
                AnimateToPressedState();
                CreateRippleEffect(e.GetPosition(this));
            }
        }

        private void OnPreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (IsEnabled)
            {
                // On release the pointer is normally still over the button, so it returns to the
                // hover colour, not the normal one.
                AnimateToHoverState();
            }
        }

        private static void OnButtonStyleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is ModernButton button)
            {
                button.ApplyButtonStyle((ModernButtonStyle)e.NewValue);
            }
        }

        private static void OnIsLoadingChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is ModernButton button)
            {
                button.UpdateLoadingState((bool)e.NewValue);
            }
        }

        private void ApplyDefaultStyle()
        {
            // These are local values, which take precedence over setters in the default style
            // found through DefaultStyleKey.
            Padding = new Thickness(16, 8, 16, 8);
            FontWeight = FontWeights.Medium;
            FontSize = 14;
            Cursor = Cursors.Hand;

            // This is the only place the initial Filled style gets applied, since the property
            // callback does not fire for a default value.
            ApplyButtonStyle(ButtonStyle);
        }

        private void ApplyButtonStyle(ModernButtonStyle style)
        {
            switch (style)
            {
                case ModernButtonStyle.Filled:
                    // Each background here must match the colours in AnimateToNormalState, or
                    // leaving the button animates to a different shade than the style set.
                    Background = new SolidColorBrush(Color.FromRgb(33, 150, 243));
                    Foreground = Brushes.White;
                    BorderThickness = new Thickness(0);
                    break;

                case ModernButtonStyle.Outlined:
                    Background = Brushes.Transparent;
                    Foreground = new SolidColorBrush(Color.FromRgb(33, 150, 243));
                    BorderBrush = new SolidColorBrush(Color.FromRgb(33, 150, 243));
                    BorderThickness = new Thickness(1);
                    break;

                case ModernButtonStyle.Text:
                    Background = Brushes.Transparent;
                    Foreground = new SolidColorBrush(Color.FromRgb(33, 150, 243));
                    BorderThickness = new Thickness(0);
                    break;

                case ModernButtonStyle.Flat:
                    Background = new SolidColorBrush(Color.FromRgb(245, 245, 245));
                    Foreground = new SolidColorBrush(Color.FromRgb(97, 97, 97));
                    BorderThickness = new Thickness(0);
                    break;
            }

            // Hover and pressed colours are filled in when unset or still holding the defaults
            // set here, so changing ButtonStyle keeps only colours that were assigned explicitly.
            SetDefaultHoverColors();
        }

        private void SetDefaultHoverColors()
        {
            // Brush == compares references. For example, Filled assigns an opaque (30,136,229)
            // brush and records it. Switching to Outlined finds the same reference and replaces it
            // with an alpha-12 blue. A brush the caller assigned is a different object and is
            // kept.
            if (HoverColor == null || HoverColor == _defaultHoverColor)
            {
                HoverColor = ButtonStyle switch
                {
                    ModernButtonStyle.Filled => new SolidColorBrush(Color.FromRgb(30, 136, 229)),
                    ModernButtonStyle.Outlined => new SolidColorBrush(Color.FromArgb(12, 33, 150, 243)),
                    ModernButtonStyle.Text => new SolidColorBrush(Color.FromArgb(12, 33, 150, 243)),
                    ModernButtonStyle.Flat => new SolidColorBrush(Color.FromRgb(238, 238, 238)),
                    _ => new SolidColorBrush(Color.FromArgb(12, 33, 150, 243))
                };
                _defaultHoverColor = HoverColor;
            }

            if (PressedColor == null || PressedColor == _defaultPressedColor)
            {
                // Filled presses to a darker opaque blue; every other style presses to blue at
                // alpha 24, twice the hover alpha of 12.
                PressedColor = ButtonStyle switch
                {
                    ModernButtonStyle.Filled => new SolidColorBrush(Color.FromRgb(25, 118, 210)),
                    _ => new SolidColorBrush(Color.FromArgb(24, 33, 150, 243))
                };
                _defaultPressedColor = PressedColor;
            }
        }

        private void AnimateToHoverState()
        {
            var animation = new ColorAnimation
            {
                To = ((SolidColorBrush)HoverColor).Color,
                Duration = TimeSpan.FromMilliseconds(150),
                EasingFunction = new CubicEase { EasingMode = EasingMode.EaseOut }
            };

            // Reading Color gives the currently displayed, possibly animated value. A fresh
            // unfrozen brush is needed because shared brushes such as Brushes.Transparent are
            // frozen and cannot be animated. The new brush starts from the visible colour.
            var brush = new SolidColorBrush(((SolidColorBrush)Background).Color);
            Background = brush;
            brush.BeginAnimation(SolidColorBrush.ColorProperty, animation);

            // Raise elevation on hover
            if (ButtonStyle == ModernButtonStyle.Filled)
            {
                ModernControlExtensions.SetElevation(this, Elevation + 1);
            }
        }

        private void AnimateToNormalState()
        {
            // These targets must match the backgrounds ApplyButtonStyle sets; Outlined and Text
            // return to transparent.
            var normalColor = ButtonStyle switch
            {
                ModernButtonStyle.Filled => Color.FromRgb(33, 150, 243),
                ModernButtonStyle.Flat => Color.FromRgb(245, 245, 245),
                _ => Colors.Transparent
            };

            var animation = new ColorAnimation
            {
                To = normalColor,
                Duration = TimeSpan.FromMilliseconds(150),
                EasingFunction = new CubicEase { EasingMode = EasingMode.EaseOut }
            };

            // Animates whichever brush is current, in place, so the colour continues from wherever
            // the hover or press animation left it.
            if (Background is SolidColorBrush brush)
            {
                brush.BeginAnimation(SolidColorBrush.ColorProperty, animation);
            }

            // Reset elevation
            ModernControlExtensions.SetElevation(this, Elevation);
        }

        private void AnimateToPressedState()
        {
            var animation = new ColorAnimation
            {
                To = ((SolidColorBrush)PressedColor).Color,
                Duration = TimeSpan.FromMilliseconds(100),
                EasingFunction = new CubicEase { EasingMode = EasingMode.EaseIn }
            };

            if (Background is SolidColorBrush brush)
            {
                brush.BeginAnimation(SolidColorBrush.ColorProperty, animation);
            }

            // Reduce elevation when pressed
            if (ButtonStyle == ModernButtonStyle.Filled)
            {
                // Math.Max keeps the level at 0 or above: Elevation 0 passes 0, Elevation 2 passes
                // 1.
                ModernControlExtensions.SetElevation(this, Math.Max(0, Elevation - 1));
            }
        }

        private void CreateRippleEffect(Point center)
        {
            // Scaling is centred on the click position, so the shrink pulls toward where the user
            // pressed. Each press replaces RenderTransform with a new transform.
            var scaleTransform = new ScaleTransform(1, 1, center.X, center.Y);
            RenderTransform = scaleTransform;

            // Scale runs from 1 to 0.95 in 100 ms, and AutoReverse brings it back to 1, so the
            // whole pulse lasts 200 ms.
            var scaleAnimation = new DoubleAnimation
            {
                From = 1,
                To = 0.95,
                Duration = TimeSpan.FromMilliseconds(100),
                AutoReverse = true,
                EasingFunction = new CubicEase { EasingMode = EasingMode.EaseInOut }
            };

            scaleTransform.BeginAnimation(ScaleTransform.ScaleXProperty, scaleAnimation);
            scaleTransform.BeginAnimation(ScaleTransform.ScaleYProperty, scaleAnimation);
        }

        private void UpdateLoadingState(bool isLoading)
        {
            // Disabling the button blocks clicks and, through the IsEnabled checks, every hover
            // and press animation while loading.
            IsEnabled = !isLoading;

            if (isLoading)
            {
                // Replaces the button's Content with LoadingContent as a direct local value.
                SetValue(ContentProperty, LoadingContent);
                Cursor = Cursors.Wait;
            }
            else
            {
                Cursor = Cursors.Hand;
            }
        }
    }
}
