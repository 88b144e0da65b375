/*
 * Extends the WPF TextBox with dependency properties for a label, helper and error text, an input
 * style, corner radius and prefix and suffix content. The constructor wires focus, text and mouse
 * events and applies a base font, padding and the look of the current InputStyle. Focus, hover and
 * leaving animate the border brush colour, and for the Outlined style the border thickness too,
 * turning red instead while HasError is set. HasError and InputStyle changes flow through
 * property-changed callbacks that rebuild the border. The ValidateInput methods set ErrorText and
 * HasError from the current Text.
 */
using System;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace Velnelor.Desktop.Win.UI.Controls
{
    /// <summary>
    /// Modern text box with smooth animations
    /// </summary>
    public class ModernTextBox : TextBox
    {
        /// <summary>
        /// Label, HelperText, ErrorText, Prefix and Suffix have no change callbacks; only HasError
        /// and InputStyle react in code when set.
        /// </summary>
        public static readonly DependencyProperty LabelProperty =
            DependencyProperty.Register(nameof(Label), typeof(string), typeof(ModernTextBox));

        public static readonly DependencyProperty HelperTextProperty =
            DependencyProperty.Register(nameof(HelperText), typeof(string), typeof(ModernTextBox));

        public static readonly DependencyProperty ErrorTextProperty =
            DependencyProperty.Register(nameof(ErrorText), typeof(string), typeof(ModernTextBox));

        /// <summary>
        /// Defaults to false; the callback fires only when the value actually changes, so setting
        /// false again does nothing.
        /// </summary>
        public static readonly DependencyProperty HasErrorProperty =
            DependencyProperty.Register(nameof(HasError), typeof(bool), typeof(ModernTextBox),
                new PropertyMetadata(false, OnHasErrorChanged));

        public static readonly DependencyProperty IsFloatingLabelEnabledProperty =
            DependencyProperty.Register(nameof(IsFloatingLabelEnabled), typeof(bool), typeof(ModernTextBox),
                new PropertyMetadata(true));

        /// <summary>
        /// Defaults to Outlined, which the constructor applies; setting another value later re-runs
        /// ApplyInputStyle through OnInputStyleChanged.
        /// </summary>
        public static readonly DependencyProperty InputStyleProperty =
            DependencyProperty.Register(nameof(InputStyle), typeof(ModernInputStyle), typeof(ModernTextBox),
                new PropertyMetadata(ModernInputStyle.Outlined, OnInputStyleChanged));

        public static readonly DependencyProperty CornerRadiusProperty =
            DependencyProperty.Register(nameof(CornerRadius), typeof(CornerRadius), typeof(ModernTextBox),
                new PropertyMetadata(new CornerRadius(4)));

        public static readonly DependencyProperty PrefixProperty =
            DependencyProperty.Register(nameof(Prefix), typeof(object), typeof(ModernTextBox));

        public static readonly DependencyProperty SuffixProperty =
            DependencyProperty.Register(nameof(Suffix), typeof(object), typeof(ModernTextBox));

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

        public bool IsFloatingLabelEnabled
        {
            get => (bool)GetValue(IsFloatingLabelEnabledProperty);
            set => SetValue(IsFloatingLabelEnabledProperty, value);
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

        public object Prefix
        {
            get => GetValue(PrefixProperty);
            set => SetValue(PrefixProperty, value);
        }

        public object Suffix
        {
            get => GetValue(SuffixProperty);
            set => SetValue(SuffixProperty, value);
        }

        static ModernTextBox()
        {
            // Makes WPF look up the default theme style keyed by ModernTextBox instead of the one
            // for TextBox.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ModernTextBox), 
                new FrameworkPropertyMetadata(typeof(ModernTextBox)));
        }

        public ModernTextBox()
        {
            SetupEventHandlers();
            // Runs before any XAML or caller settings, so InputStyle is still its Outlined default
            // here; a different style arrives later through its change callback.
            ApplyDefaultStyle();
        }

        private void SetupEventHandlers()
        {
            GotFocus += OnGotFocus;
            LostFocus += OnLostFocus;
            TextChanged += OnTextChanged;
            MouseEnter += OnMouseEnter;
            MouseLeave += OnMouseLeave;
        }

        private void OnGotFocus(object sender, RoutedEventArgs e)
        {
            AnimateToFocusedState();
            
            // On focus the label moves up whenever the feature is on and a label is set, whatever
            // the text.
            if (IsFloatingLabelEnabled && !string.IsNullOrEmpty(Label))
            {
                AnimateLabelToFloatingPosition();
            }
        }

        private void OnLostFocus(object sender, RoutedEventArgs e)
        {
            AnimateToNormalState();
            
            // On leaving, the label returns only if the field is empty, so typed text keeps it
            // floating.
            if (IsFloatingLabelEnabled && !string.IsNullOrEmpty(Label) && string.IsNullOrEmpty(Text))
            {
                AnimateLabelToNormalPosition();
            }
        }

        private void OnTextChanged(object sender, TextChangedEventArgs e)
        {
            if (IsFloatingLabelEnabled && !string.IsNullOrEmpty(Label))
            {
                // Only unfocused changes are handled here, such as text set by code or binding;
                // while the box is focused, the focus handlers decide the label position.
                if (!string.IsNullOrEmpty(Text) && !IsFocused)
                {
                    AnimateLabelToFloatingPosition();
                }
                else if (string.IsNullOrEmpty(Text) && !IsFocused)
                {
                    AnimateLabelToNormalPosition();
                }
            }
        }

        private void OnMouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // A focused field keeps its focus colour; hover and leave apply only while it is
            // unfocused.
            if (!IsFocused)
            {
                AnimateToHoverState();
            }
        }

        private void OnMouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (!IsFocused)
            {
                AnimateToNormalState();
            }
        }

        private static void OnHasErrorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The callbacks are static, so the instance is recovered from the DependencyObject
            // before its methods are called.
            if (d is ModernTextBox textBox)
            {
                textBox.UpdateErrorState((bool)e.NewValue);
            }
        }

        private static void OnInputStyleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is ModernTextBox textBox)
            {
                textBox.ApplyInputStyle((ModernInputStyle)e.NewValue);
            }
        }

        private void ApplyDefaultStyle()
        {
            // These are local values, so they take precedence over setters in a theme style, but a
            // later assignment replaces them.
            FontSize = 16;
            Padding = new Thickness(12, 8, 12, 8);
            VerticalContentAlignment = VerticalAlignment.Center;
            
            ApplyInputStyle(InputStyle);
        }

        private void ApplyInputStyle(ModernInputStyle style)
        {
            switch (style)
            {
                // Each case builds a new SolidColorBrush instead of sharing one, so the colour
                // animations change only this box's brush.
                case ModernInputStyle.Outlined:
                    Background = Brushes.Transparent;
                    BorderBrush = new SolidColorBrush(Color.FromRgb(224, 224, 224));
                    BorderThickness = new Thickness(1);
                    break;
                
                // Filled is the only case that also changes Padding and vertical alignment. The
                // other cases leave those as they are, so switching away from Filled keeps its
                // 12,16,12,8 padding and bottom alignment.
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

        private void AnimateToFocusedState()
        {
            // Animate border color to focus state
            var focusColor = HasError ? Colors.Red : Color.FromRgb(33, 150, 243); // Material Blue
            // With no From value, the animation starts from the brush's current colour, so an
            // interrupted hover or leave blends from wherever it stopped. Red replaces the blue
            // whenever HasError is true.
            var colorAnimation = new ColorAnimation
            {
                To = focusColor,
                Duration = TimeSpan.FromMilliseconds(200),
                EasingFunction = new CubicEase { EasingMode = EasingMode.EaseOut }
            };

            // Only a SolidColorBrush is animated here; any other brush keeps its colour.
            if (BorderBrush is SolidColorBrush brush)
            {
                brush.BeginAnimation(SolidColorBrush.ColorProperty, colorAnimation);
            }

            // Animate border thickness if outlined
            if (InputStyle == ModernInputStyle.Outlined)
            {
                var thicknessAnimation = new ThicknessAnimation
                {
                    To = new Thickness(2),
                    Duration = TimeSpan.FromMilliseconds(200),
                    EasingFunction = new CubicEase { EasingMode = EasingMode.EaseOut }
                };

                // After 200 ms the animation holds 2 at its end, and while held it takes
                // precedence over the local BorderThickness set by ApplyInputStyle.
                BeginAnimation(BorderThicknessProperty, thicknessAnimation);
            }
        }

        private void AnimateToNormalState()
        {
            // Returns to the resting grey 224,224,224, or stays red while HasError is set.
            var normalColor = HasError ? Colors.Red : Color.FromRgb(224, 224, 224);
            var colorAnimation = new ColorAnimation
            {
                To = normalColor,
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

                // Animates back to 1 for Outlined; the other styles use a bottom-only border,
                // which these methods never animate.
                BeginAnimation(BorderThicknessProperty, thicknessAnimation);
            }
        }

        private void AnimateToHoverState()
        {
            // Hover uses a darker grey and a 150 ms duration instead of 200; thickness is left as
            // it is.
            var hoverColor = HasError ? Colors.Red : Color.FromRgb(97, 97, 97);
            var colorAnimation = new ColorAnimation
            {
                To = hoverColor,
                Duration = TimeSpan.FromMilliseconds(150),
                EasingFunction = new CubicEase { EasingMode = EasingMode.EaseOut }
            };

            if (BorderBrush is SolidColorBrush brush)
            {
                brush.BeginAnimation(SolidColorBrush.ColorProperty, colorAnimation);
            }
        }

        private void AnimateLabelToFloatingPosition()
        {
        }

        private void AnimateLabelToNormalPosition()
        {
        }

        private void UpdateErrorState(bool hasError)
        {
            if (hasError)
            {
                // A new red brush replaces the current one, so any colour animation running on the
                // old brush no longer shows.
                BorderBrush = new SolidColorBrush(Colors.Red);
            }
            else
            {
                // Clearing the error rebuilds the style's grey brush and base thickness, and a
                // focused field then animates back to its focus colour.
                ApplyInputStyle(InputStyle);
                if (IsFocused)
                {
                    AnimateToFocusedState();
                }
            }
        }

        /// <summary>
        /// Validate the input and show error if needed
        /// </summary>
        public bool ValidateInput()
        {
            // Null and empty count as missing; whitespace-only text passes.
            if (string.IsNullOrEmpty(Text))
            {
                ErrorText = "This field is required";
                // ErrorText is set before HasError, so the message is already in place when the
                // error-state callback runs.
                HasError = true;
                return false;
            }

            ErrorText = string.Empty;
            HasError = false;
            return true;
        }

        /// <summary>
        /// Custom validation
        /// </summary>
        public bool ValidateInput(Func<string, (bool IsValid, string ErrorMessage)> validator)
        {
            // The validator gets the current Text, which may be empty. Its ErrorMessage is copied
            // to ErrorText even on success, so a null or empty message there clears the text.
            var result = validator(Text);
            HasError = !result.IsValid;
            ErrorText = result.ErrorMessage;
            return result.IsValid;
        }
    }
}
