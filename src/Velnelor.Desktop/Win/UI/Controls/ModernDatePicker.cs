/*
 * A WPF DatePicker subclass that adds label, helper and error text, an icon, a read-only flag and
 * a choice of three border styles, and sets its own look from code. The constructor hooks focus,
 * selection and calendar events, then applies a fixed font and padding and the brushes for the
 * current InputStyle. Changes to InputStyle or HasError reapply brushes through property-changed
 * callbacks. Focus changes animate the border colour, and for the Outlined style the border
 * thickness, with red winning while HasError is set. The ValidateDate overloads set HasError and
 * ErrorText and return the outcome, and picking a date clears an existing error.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace Velnelor.Desktop.Win.UI.Controls
{
    public class ModernDatePicker : DatePicker
    {
        public static readonly DependencyProperty LabelProperty =
            DependencyProperty.Register(nameof(Label), typeof(string), typeof(ModernDatePicker));

        public static readonly DependencyProperty HelperTextProperty =
            DependencyProperty.Register(nameof(HelperText), typeof(string), typeof(ModernDatePicker));

        public static readonly DependencyProperty ErrorTextProperty =
            DependencyProperty.Register(nameof(ErrorText), typeof(string), typeof(ModernDatePicker));

        /// <summary>
        /// WPF runs OnHasErrorChanged only when the value actually changes, so setting true twice
        /// repaints the border once.
        /// </summary>
        public static readonly DependencyProperty HasErrorProperty =
            DependencyProperty.Register(nameof(HasError), typeof(bool), typeof(ModernDatePicker),
                new PropertyMetadata(false, OnHasErrorChanged));

        /// <summary>
        /// The callback does not run for the default Outlined value, which is why ApplyDefaultStyle
        /// calls ApplyInputStyle itself.
        /// </summary>
        public static readonly DependencyProperty InputStyleProperty =
            DependencyProperty.Register(nameof(InputStyle), typeof(ModernInputStyle), typeof(ModernDatePicker),
                new PropertyMetadata(ModernInputStyle.Outlined, OnInputStyleChanged));

        public static readonly DependencyProperty CornerRadiusProperty =
            DependencyProperty.Register(nameof(CornerRadius), typeof(CornerRadius), typeof(ModernDatePicker),
                new PropertyMetadata(new CornerRadius(4)));

        public static readonly DependencyProperty IconProperty =
            DependencyProperty.Register(nameof(Icon), typeof(object), typeof(ModernDatePicker));

        /// <summary>
        /// Declared here rather than inherited. In this class it is read only by OnGotFocus, to
        /// skip the focus animation.
        /// </summary>
        public static readonly DependencyProperty IsReadOnlyProperty =
            DependencyProperty.Register(nameof(IsReadOnly), typeof(bool), typeof(ModernDatePicker),
                new PropertyMetadata(false));

        public string Label
        {
            get => (string)GetValue(LabelProperty);
            set => SetValue(LabelProperty, value);
        }

        public string HelperText
        {
            get => (string)GetValue(HelperTextProperty);
            set => SetValue(HelperTextProperty, value);
        }

        public string ErrorText
        {
            get => (string)GetValue(ErrorTextProperty);
            set => SetValue(ErrorTextProperty, value);
        }

        public bool HasError
        {
            get => (bool)GetValue(HasErrorProperty);
            set => SetValue(HasErrorProperty, value);
        }

        public ModernInputStyle InputStyle
        {
            get => (ModernInputStyle)GetValue(InputStyleProperty);
            set => SetValue(InputStyleProperty, value);
        }

        public CornerRadius CornerRadius
        {
            get => (CornerRadius)GetValue(CornerRadiusProperty);
            set => SetValue(CornerRadiusProperty, value);
        }

        public object Icon
        {
            get => GetValue(IconProperty);
            set => SetValue(IconProperty, value);
        }

        public bool IsReadOnly
        {
            get => (bool)GetValue(IsReadOnlyProperty);
            set => SetValue(IsReadOnlyProperty, value);
        }

        /// <summary>
        /// Overriding the default style key makes WPF look up a theme style keyed by
        /// ModernDatePicker instead of reusing the DatePicker style.
        /// </summary>
        static ModernDatePicker()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ModernDatePicker),
                new FrameworkPropertyMetadata(typeof(ModernDatePicker)));
        }

        /// <summary>
        /// ApplyDefaultStyle sets local values, which take precedence over any setters in the theme
        /// style looked up above.
        /// </summary>
        public ModernDatePicker()
        {
            SetupEventHandlers();
            ApplyDefaultStyle();
        }

        private void SetupEventHandlers()
        {
            GotFocus += OnGotFocus;
            LostFocus += OnLostFocus;
            SelectedDateChanged += OnSelectedDateChanged;
            CalendarOpened += OnCalendarOpened;
            CalendarClosed += OnCalendarClosed;
        }

        private void OnGotFocus(object sender, RoutedEventArgs e)
        {
            if (IsReadOnly) return;

            AnimateToFocusedState();
        }

        /// <summary>
        /// This runs even when IsReadOnly is set, so the border returns to grey, or red while an
        /// error is shown.
        /// </summary>
        private void OnLostFocus(object sender, RoutedEventArgs e)
        {
            AnimateToNormalState();
        }

        /// <summary>
        /// Picking a date can only clear an error here. Clearing the date does not raise one; that
        /// is left to ValidateDate.
        /// </summary>
        private void OnSelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            ValidateSelection();
        }

        private void OnCalendarOpened(object sender, RoutedEventArgs e)
        {
            ApplyCalendarStyling();
        }

        private void OnCalendarClosed(object sender, RoutedEventArgs e)
        {
        }

        private static void OnHasErrorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is ModernDatePicker picker)
            {
                picker.UpdateErrorState((bool)e.NewValue);
            }
        }

        private static void OnInputStyleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is ModernDatePicker picker)
            {
                picker.ApplyInputStyle((ModernInputStyle)e.NewValue);
            }
        }

        /// <summary>
        /// ApplyInputStyle runs last, so the Filled style can override the padding and vertical
        /// alignment set just above.
        /// </summary>
        private void ApplyDefaultStyle()
        {
            FontSize = 16;
            Padding = new Thickness(12, 8, 12, 8);
            VerticalContentAlignment = VerticalAlignment.Center;
            SelectedDateFormat = DatePickerFormat.Short;
            ApplyInputStyle(InputStyle);
        }

        /// <summary>
        /// Each case assigns a new SolidColorBrush. The focus animations run on the brush instance,
        /// so any change of style drops a running colour animation along with the old brush.
        /// </summary>
        private void ApplyInputStyle(ModernInputStyle style)
        {
            switch (style)
            {
                case ModernInputStyle.Outlined:
                    Background = Brushes.Transparent;
                    BorderBrush = new SolidColorBrush(Color.FromRgb(224, 224, 224));
                    BorderThickness = new Thickness(1);
                    break;

                case ModernInputStyle.Filled:
                    Background = new SolidColorBrush(Color.FromRgb(245, 245, 245));
                    BorderThickness = new Thickness(0, 0, 0, 1);
                    BorderBrush = new SolidColorBrush(Color.FromRgb(224, 224, 224));
                    Padding = new Thickness(12, 16, 12, 8);
                    VerticalContentAlignment = VerticalAlignment.Bottom;
                    break;

                case ModernInputStyle.Standard:
                    Background = Brushes.Transparent;
                    BorderThickness = new Thickness(0, 0, 0, 1);
                    BorderBrush = new SolidColorBrush(Color.FromRgb(224, 224, 224));
                    break;
            }
        }

        /// <summary>
        /// Runs on every CalendarOpened. If the template has no PART_Popup, or the popup child is
        /// not a Calendar, nothing is changed.
        /// </summary>
        private void ApplyCalendarStyling()
        {
            if (Template?.FindName("PART_Popup", this) is Popup popup)
            {
                if (popup.Child is Calendar calendar)
                {
                    calendar.Background = new SolidColorBrush(Colors.White);
                    calendar.BorderBrush = new SolidColorBrush(Color.FromRgb(224, 224, 224));
                    calendar.BorderThickness = new Thickness(1);

                    // Add shadow effect
                    calendar.Effect = new System.Windows.Media.Effects.DropShadowEffect
                    {
                        Color = Colors.Black,
                        Direction = 270,
                        ShadowDepth = 4,
                        BlurRadius = 12,
                        Opacity = 0.3
                    };
                }
            }
        }

        /// <summary>
        /// Animates the Color of the current BorderBrush toward blue (33,150,243), or red while
        /// HasError is set. The brush must be a SolidColorBrush, as ApplyInputStyle and
        /// UpdateErrorState create. Any other brush gets no colour animation. For Outlined the
        /// thickness also grows from 1 to 2 and stays there after the animation ends.
        /// </summary>
        private void AnimateToFocusedState()
        {
            var targetColor = HasError ? Colors.Red : Color.FromRgb(33, 150, 243);

            var colorAnimation = new ColorAnimation
            {
                To = targetColor,
                Duration = TimeSpan.FromMilliseconds(200),
                EasingFunction = new CubicEase { EasingMode = EasingMode.EaseOut }
            };

            if (BorderBrush is SolidColorBrush brush)
            {
                brush.BeginAnimation(SolidColorBrush.ColorProperty, colorAnimation);
            }

            if (InputStyle == ModernInputStyle.Outlined)
            {
                var thicknessAnimation = new ThicknessAnimation
                {
                    To = new Thickness(2),
                    Duration = TimeSpan.FromMilliseconds(200),
                    EasingFunction = new CubicEase { EasingMode = EasingMode.EaseOut }
                };
                BeginAnimation(BorderThicknessProperty, thicknessAnimation);
            }
        }

        /// <summary>
        /// Mirrors the focused animation: the colour goes back to grey 224 or stays red, and for
        /// Outlined the held thickness returns to 1.
        /// </summary>
        private void AnimateToNormalState()
        {
            var targetColor = HasError ? Colors.Red : Color.FromRgb(224, 224, 224);

            var colorAnimation = new ColorAnimation
            {
                To = targetColor,
                Duration = TimeSpan.FromMilliseconds(200),
                EasingFunction = new CubicEase { EasingMode = EasingMode.EaseOut }
            };

            if (BorderBrush is SolidColorBrush brush)
            {
                brush.BeginAnimation(SolidColorBrush.ColorProperty, colorAnimation);
            }

            if (InputStyle == ModernInputStyle.Outlined)
            {
                var thicknessAnimation = new ThicknessAnimation
                {
                    To = new Thickness(1),
                    Duration = TimeSpan.FromMilliseconds(200),
                    EasingFunction = new CubicEase { EasingMode = EasingMode.EaseOut }
                };
                BeginAnimation(BorderThicknessProperty, thicknessAnimation);
            }
        }

        /// <summary>
        /// Setting an error swaps in a new red brush, leaving any colour animation behind on the
        /// old one. Clearing it restores the style's grey brush, then replays the focus animation
        /// when the picker itself still holds focus.
        /// </summary>
        private void UpdateErrorState(bool hasError)
        {
            if (hasError)
            {
                BorderBrush = new SolidColorBrush(Colors.Red);
            }
            else
            {
                ApplyInputStyle(InputStyle);
                if (IsFocused)
                {
                    AnimateToFocusedState();
                }
            }
        }

        private void ValidateSelection()
        {
            if (SelectedDate.HasValue && HasError)
            {
                HasError = false;
                ErrorText = string.Empty;
            }
        }

        /// <summary>
        /// A call with no arguments binds to this overload rather than the optional-parameter one,
        /// because C# prefers candidates that omit no optional parameters.
        /// </summary>
        public bool ValidateDate()
        {
            if (!SelectedDate.HasValue)
            {
                ErrorText = "Please select a date";
                HasError = true;
                return false;
            }

            HasError = false;
            ErrorText = string.Empty;
            return true;
        }

        /// <summary>
        /// Checks run in order: a missing date, then the lower bound, then the upper bound. The
        /// bounds are inclusive because the comparisons are strict: a SelectedDate equal to minDate
        /// passes. Whole DateTime values are compared, so a minDate with a time of day can reject a
        /// date on that same day. Messages use the culture's short date format.
        /// </summary>
        public bool ValidateDate(DateTime? minDate = null, DateTime? maxDate = null)
        {
            if (!SelectedDate.HasValue)
            {
                ErrorText = "Please select a date";
                HasError = true;
                return false;
            }

            if (minDate.HasValue && SelectedDate.Value < minDate.Value)
            {
                ErrorText = $"Date must be on or after {minDate.Value:d}";
                HasError = true;
                return false;
            }

            if (maxDate.HasValue && SelectedDate.Value > maxDate.Value)
            {
                ErrorText = $"Date must be on or before {maxDate.Value:d}";
                HasError = true;
                return false;
            }

            HasError = false;
            ErrorText = string.Empty;
            return true;
        }

        /// <summary>
        /// The validator receives SelectedDate, which may be null. Its message is copied to
        /// ErrorText even when it reports success, so a passing validator should return an empty
        /// message.
        /// </summary>
        public bool ValidateDate(Func<DateTime?, (bool isValid, string errorMessage)> validator)
        {
            var result = validator(SelectedDate);
            HasError = !result.isValid;
            ErrorText = result.errorMessage;
            return result.isValid;
        }

        /// <summary>
        /// The opacity fades from 1.0 to 0.5 in 100 ms and back again, 200 ms in all, and the date
        /// is assigned only in Completed, after the reverse. That assignment raises
        /// SelectedDateChanged, which can clear a shown error. At the end the animation holds
        /// opacity at 1.0.
        /// </summary>
        public void SetDateWithAnimation(DateTime? date)
        {
            var fadeAnimation = new DoubleAnimation
            {
                From = 1.0,
                To = 0.5,
                Duration = TimeSpan.FromMilliseconds(100),
                AutoReverse = true,
                EasingFunction = new CubicEase { EasingMode = EasingMode.EaseInOut }
            };

            fadeAnimation.Completed += (s, e) =>
            {
                SelectedDate = date;
            };

            BeginAnimation(OpacityProperty, fadeAnimation);
        }

        public void ClearDateWithAnimation()
        {
            SetDateWithAnimation(null);
        }

        /// <summary>
        /// DateTime.Today is read at call time, before the fade starts, not when the date is
        /// finally assigned.
        /// </summary>
        public void SetToday()
        {
            SetDateWithAnimation(DateTime.Today);
        }
    }
}
