/*
 * Implements a borderless, semi-transparent dialog window whose type picks a symbol icon and whose
 * Enter and Escape keys choose a primary or secondary result. Dependency properties hold the text,
 * type and loading state, and their change callbacks restyle the window or disable it. A chosen
 * result is stored in Result and announced through events, and then the window fades out and
 * closes. The static Show*Async helpers configure an instance, open it modelessly with Show and
 * turn the first result or the Closed event into an awaited task.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Threading.Tasks;
using System.Windows.Input;

namespace Velnelor.Desktop.Win.UI.Controls
{
    /// <summary>
    /// Picks up its visual template from a style keyed to this type (see the static constructor),
    /// so the buttons and message layout live outside this class.
    /// </summary>
    public class ModernDialog : Window
    {
        #region Dependency Properties

        /// <summary>
        /// Typed as object so a template can present anything, though ApplyDialogTypeStyle only
        /// ever assigns single-symbol strings.
        /// </summary>
        public static readonly DependencyProperty DialogIconProperty =
            DependencyProperty.Register(nameof(DialogIcon), typeof(object), typeof(ModernDialog));

        /// <summary>
        /// The change callback runs only when the value actually changes, which is why the
        /// constructor applies the style for the default Information type itself.
        /// </summary>
        public static readonly DependencyProperty DialogTypeProperty =
            DependencyProperty.Register(nameof(DialogType), typeof(ModernDialogType), typeof(ModernDialog),
                new PropertyMetadata(ModernDialogType.Information, OnDialogTypeChanged));

        public static readonly DependencyProperty PrimaryButtonTextProperty =
            DependencyProperty.Register(nameof(PrimaryButtonText), typeof(string), typeof(ModernDialog),
                new PropertyMetadata("OK"));

        public static readonly DependencyProperty SecondaryButtonTextProperty =
            DependencyProperty.Register(nameof(SecondaryButtonText), typeof(string), typeof(ModernDialog),
                new PropertyMetadata("Cancel"));

        /// <summary>
        /// Defaults to true, but every helper except ShowConfirmAsync sets it to false.
        /// </summary>
        public static readonly DependencyProperty ShowSecondaryButtonProperty =
            DependencyProperty.Register(nameof(ShowSecondaryButton), typeof(bool), typeof(ModernDialog),
                new PropertyMetadata(true));

        public static readonly DependencyProperty DialogMessageProperty =
            DependencyProperty.Register(nameof(DialogMessage), typeof(string), typeof(ModernDialog));

        /// <summary>
        /// While true, the window is disabled and both button handlers return without acting.
        /// </summary>
        public static readonly DependencyProperty IsLoadingProperty =
            DependencyProperty.Register(nameof(IsLoading), typeof(bool), typeof(ModernDialog),
                new PropertyMetadata(false, OnIsLoadingChanged));

        #endregion

        #region Properties

        public object DialogIcon
        {
            get => GetValue(DialogIconProperty);
            set => SetValue(DialogIconProperty, value);
        }

        public ModernDialogType DialogType
        {
            get => (ModernDialogType)GetValue(DialogTypeProperty);
            set => SetValue(DialogTypeProperty, value);
        }

        public string PrimaryButtonText
        {
            get => (string)GetValue(PrimaryButtonTextProperty);
            set => SetValue(PrimaryButtonTextProperty, value);
        }

        public string SecondaryButtonText
        {
            get => (string)GetValue(SecondaryButtonTextProperty);
            set => SetValue(SecondaryButtonTextProperty, value);
        }

        public bool ShowSecondaryButton
        {
            get => (bool)GetValue(ShowSecondaryButtonProperty);
            set => SetValue(ShowSecondaryButtonProperty, value);
        }

        public string DialogMessage
        {
            get => (string)GetValue(DialogMessageProperty);
            set => SetValue(DialogMessageProperty, value);
        }

        public bool IsLoading
        {
            get => (bool)GetValue(IsLoadingProperty);
            set => SetValue(IsLoadingProperty, value);
        }

        /// <summary>
        /// Set only by the button handlers, before ResultChosen is raised.
        /// </summary>
        public ModernDialogResult Result { get; private set; }

        #endregion

        #region Events

        /// <summary>
        /// Raised after the matching button event, with the same value that was just stored in
        /// Result.
        /// </summary>
        public event EventHandler<ModernDialogResultEventArgs>? ResultChosen;
        public event EventHandler? PrimaryButtonClicked;
        public event EventHandler? SecondaryButtonClicked;

        #endregion

        #region Constructors

        /// <summary>
        /// Without this override the window would keep Window's default style and ignore any
        /// template defined for ModernDialog.
        /// </summary>
        static ModernDialog()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ModernDialog),
                new FrameworkPropertyMetadata(typeof(ModernDialog)));
        }

        /// <summary>
        /// ApplyDefaultStyle must follow InitializeDialog, since it sets the icon through
        /// ApplyDialogTypeStyle on an already configured window.
        /// </summary>
        public ModernDialog()
        {
            InitializeDialog();
            SetupEventHandlers();
            ApplyDefaultStyle();
        }

        #endregion

        #region Initialization

        private void InitializeDialog()
        {
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            ResizeMode = ResizeMode.NoResize;
            ShowInTaskbar = false;
            WindowStyle = WindowStyle.None;
            // WPF accepts AllowsTransparency only together with WindowStyle.None and only before
            // the window is shown, so these two settings go together here in the constructor.
            AllowsTransparency = true;
            Background = Brushes.Transparent;
            
            // Set default size
            Width = 400;
            MinHeight = 200;
            // Width stays fixed at 400 while the height follows the content. A short message still
            // gets at least 200.
            SizeToContent = SizeToContent.Height;
        }

        private void SetupEventHandlers()
        {
            Loaded += OnLoaded;
            KeyDown += OnKeyDown;
            MouseLeftButtonDown += OnMouseLeftButtonDown;
        }

        private void ApplyDefaultStyle()
        {
            FontSize = 14;
            FontFamily = new FontFamily("Segoe UI");
            
            // DialogType still holds its default, Information, at this point, so this gives every
            // new dialog the information icon before any initializer sets another type.
            ApplyDialogTypeStyle(DialogType);
        }

        #endregion

        #region Event Handlers

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            AnimateIn();
        }

        /// <summary>
        /// Enter and Escape are the only routes in this class to the two handlers. Other keys pass
        /// through unhandled.
        /// </summary>
        private void OnKeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Enter:
                    HandlePrimaryButton();
                    break;
                case Key.Escape:
                    HandleSecondaryButton();
                    break;
            }
        }

        private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
            {
                // With WindowStyle.None there is no title bar, so dragging anywhere on the window
                // moves it.
                DragMove();
            }
        }

        #endregion

        #region Style Management

        private static void OnDialogTypeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is ModernDialog dialog)
            {
                dialog.ApplyDialogTypeStyle((ModernDialogType)e.NewValue);
            }
        }

        private static void OnIsLoadingChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is ModernDialog dialog)
            {
                dialog.UpdateLoadingState((bool)e.NewValue);
            }
        }

        /// <summary>
        /// An enum value not listed here leaves the previous icon in place.
        /// </summary>
        private void ApplyDialogTypeStyle(ModernDialogType type)
        {
            switch (type)
            {
                case ModernDialogType.Information:
                    DialogIcon = "ℹ";
                    break;
                case ModernDialogType.Warning:
                    DialogIcon = "⚠";
                    break;
                case ModernDialogType.Error:
                    DialogIcon = "✕";
                    break;
                case ModernDialogType.Success:
                    DialogIcon = "✓";
                    break;
                case ModernDialogType.Question:
                    DialogIcon = "?";
                    break;
            }
        }

        #endregion

        #region Animations

        private void AnimateIn()
        {
            var animation = new DoubleAnimation
            {
                From = 0,
                To = 1,
                Duration = TimeSpan.FromMilliseconds(300),
                EasingFunction = new CubicEase { EasingMode = EasingMode.EaseOut }
            };

            try
            {
                // Starting from 0 avoids a visible flash at full opacity before the animation's
                // first frame.
                Opacity = 0;
                BeginAnimation(OpacityProperty, animation);
            }
            catch (System.InvalidOperationException)
            {
                // If the animation cannot start, the window is made fully visible so it does not
                // stay at opacity 0.
                Opacity = 1;
            }
        }

        private async Task AnimateOut()
        {
            var animation = new DoubleAnimation
            {
                From = 1,
                To = 0,
                Duration = TimeSpan.FromMilliseconds(200),
                EasingFunction = new CubicEase { EasingMode = EasingMode.EaseIn }
            };

            // Lets the caller await the fade, because BeginAnimation returns at once.
            var tcs = new TaskCompletionSource<bool>();
            animation.Completed += (s, e) => tcs.SetResult(true);
            
            try
            {
                BeginAnimation(OpacityProperty, animation);
                await tcs.Task;
            }
            catch (System.InvalidOperationException)
            {
                // With no fade running, opacity is forced to 0 so the window still ends hidden
                // before Close.
                Opacity = 0;
            }
        }

        #endregion

        #region Button Handlers

        /// <summary>
        /// Set on the first button press and never cleared, so a second Enter or Escape during the
        /// 200 ms fade cannot raise the events or call Close twice.
        /// </summary>
        private bool _isClosing;

        private async void HandlePrimaryButton()
        {
            if (IsLoading || _isClosing) return;
            _isClosing = true;
            
            Result = ModernDialogResult.Primary;
            // The specific button event fires before ResultChosen, so its listeners run before
            // ShowDialogAsync's task is completed.
            PrimaryButtonClicked?.Invoke(this, EventArgs.Empty);
            ResultChosen?.Invoke(this, new ModernDialogResultEventArgs(Result));
            
            // The result is already delivered at this point; the awaiting caller resumes while the
            // window is still fading out.
            await AnimateOut();
            Close();
        }

        private async void HandleSecondaryButton()
        {
            if (IsLoading || _isClosing) return;
            _isClosing = true;
            
            Result = ModernDialogResult.Secondary;
            SecondaryButtonClicked?.Invoke(this, EventArgs.Empty);
            ResultChosen?.Invoke(this, new ModernDialogResultEventArgs(Result));
            
            await AnimateOut();
            Close();
        }

        private void UpdateLoadingState(bool isLoading)
        {
            // Disabling the whole window blocks input to every control in the template, not only
            // the buttons.
            IsEnabled = !isLoading;
        }

        #endregion

        #region Helper Methods

        /// <summary>
        /// Shows a dialog with the specified message and options
        /// </summary>
        public static async Task<ModernDialogResult> ShowAsync(string message, string title = "Velnelor Desktop", 
            ModernDialogType type = ModernDialogType.Information, Window? owner = null)
        {
            // CenterOwner positions the dialog relative to this Owner, which falls back to the
            // application's main window when none is passed.
            var dialog = new ModernDialog
            {
                Title = title,
                DialogMessage = message,
                DialogType = type,
                ShowSecondaryButton = false,
                Owner = owner ?? Application.Current.MainWindow
            };

            return await ShowDialogAsync(dialog);
        }

        /// <summary>
        /// Shows a confirmation dialog with primary and secondary options
        /// </summary>
        public static async Task<ModernDialogResult> ShowConfirmAsync(string message, string title = "Confirm",
            string primaryButtonText = "Yes", string secondaryButtonText = "No", Window? owner = null)
        {
            var dialog = new ModernDialog
            {
                Title = title,
                DialogMessage = message,
                DialogType = ModernDialogType.Question,
                PrimaryButtonText = primaryButtonText,
                SecondaryButtonText = secondaryButtonText,
                ShowSecondaryButton = true,
                Owner = owner ?? Application.Current.MainWindow
            };

            return await ShowDialogAsync(dialog);
        }

        /// <summary>
        /// Shows an error dialog
        /// </summary>
        public static async Task<ModernDialogResult> ShowErrorAsync(string message, string title = "Error", Window? owner = null)
        {
            var dialog = new ModernDialog
            {
                Title = title,
                DialogMessage = message,
                DialogType = ModernDialogType.Error,
                ShowSecondaryButton = false,
                Owner = owner ?? Application.Current.MainWindow
            };

            return await ShowDialogAsync(dialog);
        }

        /// <summary>
        /// Shows a warning dialog
        /// </summary>
        public static async Task<ModernDialogResult> ShowWarningAsync(string message, string title = "Warning", Window? owner = null)
        {
            var dialog = new ModernDialog
            {
                Title = title,
                DialogMessage = message,
                DialogType = ModernDialogType.Warning,
                ShowSecondaryButton = false,
                Owner = owner ?? Application.Current.MainWindow
            };

            return await ShowDialogAsync(dialog);
        }

        /// <summary>
        /// Shows a success dialog
        /// </summary>
        public static async Task<ModernDialogResult> ShowSuccessAsync(string message, string title = "Success", Window? owner = null)
        {
            var dialog = new ModernDialog
            {
                Title = title,
                DialogMessage = message,
                DialogType = ModernDialogType.Success,
                ShowSecondaryButton = false,
                Owner = owner ?? Application.Current.MainWindow
            };

            return await ShowDialogAsync(dialog);
        }

        private static async Task<ModernDialogResult> ShowDialogAsync(ModernDialog dialog)
        {
            // Completed by whichever comes first, the chosen result or the window closing, so the
            // returned task finishes in both cases.
            var tcs = new TaskCompletionSource<ModernDialogResult>();
            
            // TrySetResult is used because the Closed handler may already have completed the task.
            dialog.ResultChosen += (s, e) => tcs.TrySetResult(e.Result);
            dialog.Closed += (s, e) => 
            {
                // Covers a window closed by other means, for example by calling Close from code.
                // The caller then receives Result as it stands, its default value if no button
                // ran.
                if (!tcs.Task.IsCompleted)
                    tcs.SetResult(dialog.Result);
            };

            // Show returns immediately rather than blocking like ShowDialog, so the owner window
            // stays usable while the task is pending.
            dialog.Show();
            return await tcs.Task;
        }

        #endregion
    }

    /// <summary>
    /// Carries the chosen result to ResultChosen listeners; the value is fixed at construction.
    /// </summary>
    public class ModernDialogResultEventArgs : EventArgs
    {
        public ModernDialogResult Result { get; }

        public ModernDialogResultEventArgs(ModernDialogResult result)
        {
            Result = result;
        }
    }
}
