/*
 * Gives WPF elements rounded corners, a drop-shadow elevation, a click ripple, preset looks and
 * short entrance and exit animations, through attached properties and extension methods. Each
 * attached property that has a change callback applies its new value to the element right away.
 * ModernStyle works by setting Elevation and CornerRadius, so part of its effect arrives through
 * those properties' own callbacks. RippleColor is read only at click time, when the ripple handler
 * draws a temporary ellipse into a panel inside the element and removes it once its fade ends. The
 * animation helpers start opacity, translate or scale animations directly and need no earlier
 * setup.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;

namespace Velnelor.Desktop.Win.UI.Controls;

/// <summary>
/// Extensions modernes pour les contrôles avec animations micro et effets Material Design
/// </summary>
public static class ModernControlExtensions
{
    #region Propriétés attachées

    /// <summary>
    /// Rayon des coins arrondis
    /// </summary>
    public static readonly DependencyProperty CornerRadiusProperty =
        DependencyProperty.RegisterAttached(
            "CornerRadius",
            typeof(CornerRadius),
            typeof(ModernControlExtensions),
            new PropertyMetadata(new CornerRadius(0), OnCornerRadiusChanged));

    public static CornerRadius GetCornerRadius(DependencyObject obj)
    {
        return (CornerRadius)obj.GetValue(CornerRadiusProperty);
    }

    public static void SetCornerRadius(DependencyObject obj, CornerRadius value)
    {
        obj.SetValue(CornerRadiusProperty, value);
    }

    /// <summary>
    /// Only a Border takes the value visibly. On any other element, including a Control given a
    /// corner radius by ApplyModernStyle, the value is only stored.
    /// </summary>
    private static void OnCornerRadiusChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is Border border)
        {
            border.CornerRadius = (CornerRadius)e.NewValue;
        }
    }

    /// <summary>
    /// Élévation (ombre portée)
    /// </summary>
    public static readonly DependencyProperty ElevationProperty =
        DependencyProperty.RegisterAttached(
            "Elevation",
            typeof(int),
            typeof(ModernControlExtensions),
            new PropertyMetadata(0, OnElevationChanged));

    public static int GetElevation(DependencyObject obj)
    {
        return (int)obj.GetValue(ElevationProperty);
    }

    public static void SetElevation(DependencyObject obj, int value)
    {
        obj.SetValue(ElevationProperty, value);
    }

    /// <summary>
    /// WPF raises this callback only when the stored value changes. Setting the same elevation
    /// twice does not rebuild the shadow.
    /// </summary>
    private static void OnElevationChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is FrameworkElement element)
        {
            var elevation = (int)e.NewValue;
            ApplyElevation(element, elevation);
        }
    }

    /// <summary>
    /// Élévation au survol
    /// </summary>
    public static readonly DependencyProperty HoverElevationProperty =
        DependencyProperty.RegisterAttached(
            "HoverElevation",
            typeof(int),
            typeof(ModernControlExtensions),
            new PropertyMetadata(0));

    /// <summary>
    /// Registered without a change callback, so setting it does not change the element's Effect by
    /// itself.
    /// </summary>
    public static int GetHoverElevation(DependencyObject obj)
    {
        return (int)obj.GetValue(HoverElevationProperty);
    }

    public static void SetHoverElevation(DependencyObject obj, int value)
    {
        obj.SetValue(HoverElevationProperty, value);
    }

    /// <summary>
    /// Couleur de l'effet ripple
    /// </summary>
    public static readonly DependencyProperty RippleColorProperty =
        DependencyProperty.RegisterAttached(
            "RippleColor",
            typeof(Brush),
            typeof(ModernControlExtensions),
            new PropertyMetadata(new SolidColorBrush(Colors.White)));

    public static Brush GetRippleColor(DependencyObject obj)
    {
        return (Brush)obj.GetValue(RippleColorProperty);
    }

    public static void SetRippleColor(DependencyObject obj, Brush value)
    {
        obj.SetValue(RippleColorProperty, value);
    }

    /// <summary>
    /// Active l'effet ripple
    /// </summary>
    public static readonly DependencyProperty EnableRippleProperty =
        DependencyProperty.RegisterAttached(
            "EnableRipple",
            typeof(bool),
            typeof(ModernControlExtensions),
            new PropertyMetadata(false, OnEnableRippleChanged));

    public static bool GetEnableRipple(DependencyObject obj)
    {
        return (bool)obj.GetValue(EnableRippleProperty);
    }

    public static void SetEnableRipple(DependencyObject obj, bool value)
    {
        obj.SetValue(EnableRippleProperty, value);
    }

    /// <summary>
    /// Only a ButtonBase that changes to true gets the click handler. Other element types and a
    /// change to false are ignored here.
    /// </summary>
    private static void OnEnableRippleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is ButtonBase button && (bool)e.NewValue)
        {
            EnableRippleEffect(button);
        }
    }

    /// <summary>
    /// Style moderne du contrôle
    /// </summary>
    public static readonly DependencyProperty ModernStyleProperty =
        DependencyProperty.RegisterAttached(
            "ModernStyle",
            typeof(ModernStyle),
            typeof(ModernControlExtensions),
            new PropertyMetadata(ModernStyle.Default, OnModernStyleChanged));

    public static ModernStyle GetModernStyle(DependencyObject obj)
    {
        return (ModernStyle)obj.GetValue(ModernStyleProperty);
    }

    public static void SetModernStyle(DependencyObject obj, ModernStyle value)
    {
        obj.SetValue(ModernStyleProperty, value);
    }

    private static void OnModernStyleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is FrameworkElement element)
        {
            ApplyModernStyle(element, (ModernStyle)e.NewValue);
        }
    }

    #endregion

    #region Implémentation

    /// <summary>
    /// Applique une ombre portée (élévation Material Design)
    /// </summary>
    private static void ApplyElevation(FrameworkElement element, int elevation)
    {
        // Zero or a negative value removes the element's whole Effect, not just a shadow set by
        // this class.
        if (elevation <= 0)
        {
            element.Effect = null;
            return;
        }

        // Calcul de l'ombre selon le niveau d'élévation (Material Design)
        var elevationValue = Math.Max(0, Math.Min(elevation, 24));
        
        // The level is capped at 24, and depth and blur grow with it: elevation 2 gives depth 1
        // and blur 4, while elevation 30 is capped to 24 and gives depth 12 and blur 48. A
        // direction of 270 puts the shadow below the element.
        var shadow = new DropShadowEffect
        {
            Color = Colors.Black,
            Direction = 270,
            ShadowDepth = elevationValue * 0.5,
            BlurRadius = elevationValue * 2,
            Opacity = 0.3
        };

        element.Effect = shadow;
    }

    /// <summary>
    /// Active l'effet ripple (Material Design) au clic
    /// </summary>
    private static void EnableRippleEffect(ButtonBase button)
    {
        // The tunneling Preview event is used because it is raised before the button's own
        // mouse-down handling, which can mark the bubbling event as handled.
        button.PreviewMouseLeftButtonDown += (sender, e) =>
        {
            if (sender is not FrameworkElement element)
                return;

            var position = e.GetPosition(element);
            CreateRippleAnimation(element, position);
        };
    }

    /// <summary>
    /// Crée une animation ripple à la position du clic
    /// </summary>
    private static void CreateRippleAnimation(FrameworkElement element, Point center)
    {
        // Using the larger side as the radius lets the ellipse grow to twice that size. A 120×40
        // button has radius 120, so its ripple grows to 240×240 and covers the whole button.
        var radius = Math.Max(element.ActualWidth, element.ActualHeight);
        
        var rippleEllipse = new System.Windows.Shapes.Ellipse
        {
            Width = 0,
            Height = 0,
            Fill = GetRippleColor(element),
            Opacity = 0.3,
            HorizontalAlignment = HorizontalAlignment.Left,
            VerticalAlignment = VerticalAlignment.Top,
            Margin = new Thickness(center.X, center.Y, 0, 0),
            IsHitTestVisible = false
        };

        // The ripple is added as a child of the element when it is itself a Panel, otherwise of
        // the first Panel found in its visual tree (for a button, inside its template).
        var panel = element as Panel ?? FindPanel(element);
        // If the element is not a panel and no panel exists in its visual tree, no ripple is drawn
        // and the click goes on normally.
        if (panel != null)
        {
            // The click point is relative to the element, and the panel may sit at an offset
            // inside the template. The point is converted into panel coordinates, and the
            // ellipse's top-left corner is placed there through its Margin, which works because
            // the ellipse is aligned left and top.
            var origin = element.TranslatePoint(center, panel);
            rippleEllipse.Margin = new Thickness(origin.X, origin.Y, 0, 0);
            panel.Children.Add(rippleEllipse);
            // The high Z-index draws the ellipse above the panel's other children, such as the
            // button's content.
            Panel.SetZIndex(rippleEllipse, 1000);

            // Animation d'élargissement
            var widthAnimation = new DoubleAnimation(0, radius * 2, TimeSpan.FromMilliseconds(300))
            {
                EasingFunction = new CubicEase { EasingMode = EasingMode.EaseOut }
            };

            var heightAnimation = new DoubleAnimation(0, radius * 2, TimeSpan.FromMilliseconds(300))
            {
                EasingFunction = new CubicEase { EasingMode = EasingMode.EaseOut }
            };

            // Animation de fade out
            var opacityAnimation = new DoubleAnimation(0.3, 0, TimeSpan.FromMilliseconds(300))
            {
                BeginTime = TimeSpan.FromMilliseconds(150)
            };

            // Removing the ellipse when the fade ends keeps the panel from collecting one extra
            // child per click.
            opacityAnimation.Completed += (s, e) => panel.Children.Remove(rippleEllipse);

            rippleEllipse.BeginAnimation(FrameworkElement.WidthProperty, widthAnimation);
            rippleEllipse.BeginAnimation(FrameworkElement.HeightProperty, heightAnimation);
            rippleEllipse.BeginAnimation(UIElement.OpacityProperty, opacityAnimation);
        }
    }

    /// <summary>
    /// Searches depth-first and returns the first Panel that is not an items host. WPF throws if
    /// code adds children directly to an items-host panel. Returns null when the element has no
    /// visual children yet, for example before its template has been applied.
    /// </summary>
    private static Panel? FindPanel(DependencyObject parent)
    {
        for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
        {
            var child = VisualTreeHelper.GetChild(parent, i);
            if (child is Panel found && !found.IsItemsHost)
                return found;
            var nested = FindPanel(child);
            if (nested != null)
                return nested;
        }
        return null;
    }

    /// <summary>
    /// Applique un style moderne au contrôle
    /// </summary>
    private static void ApplyModernStyle(FrameworkElement element, ModernStyle style)
    {
        // Default and any value with no case change nothing. No case undoes an earlier style's
        // changes: switching from Outlined to Filled keeps the one-pixel border.
        switch (style)
        {
            case ModernStyle.Elevated:
                // Going through the attached setter triggers OnElevationChanged, which builds the
                // shadow. The same holds for the corner-radius setter just after it.
                SetElevation(element, 2);
                SetCornerRadius(element, new CornerRadius(4));
                break;

            case ModernStyle.Outlined:
                if (element is Control control)
                {
                    control.BorderThickness = new Thickness(1);
                    control.BorderBrush = new SolidColorBrush(Color.FromArgb(0xFF, 0xE0, 0xE0, 0xE0));
                }
                SetCornerRadius(element, new CornerRadius(4));
                break;

            case ModernStyle.Filled:
                if (element is Control filledControl)
                {
                    filledControl.Background = new SolidColorBrush(Color.FromArgb(0xFF, 0xF5, 0xF5, 0xF5));
                }
                SetCornerRadius(element, new CornerRadius(4));
                break;

            case ModernStyle.Flat:
                // The shadow is cleared through the Elevation callback, which runs only if the
                // stored elevation was not already 0.
                SetElevation(element, 0);
                if (element is Control flatControl)
                {
                    flatControl.BorderThickness = new Thickness(0);
                }
                break;
        }
    }

    /// <summary>
    /// Animation d'apparition en fondu
    /// </summary>
    public static void FadeIn(this FrameworkElement element, TimeSpan duration = default)
    {
        // default(TimeSpan) is zero, so a zero duration is read as "use the default". A caller
        // cannot ask for an instant change.
        if (duration == default)
            duration = TimeSpan.FromMilliseconds(250);

        var animation = new DoubleAnimation
        {
            From = 0,
            To = 1,
            Duration = duration,
            EasingFunction = new CubicEase { EasingMode = EasingMode.EaseOut }
        };

        // The animation starts from 0 even if the element is already partly visible. It replaces
        // any opacity animation already running, then holds at 1, so later direct writes to
        // Opacity have no visible effect while it stays applied.
        element.BeginAnimation(UIElement.OpacityProperty, animation);
    }

    /// <summary>
    /// Animation de disparition en fondu
    /// </summary>
    public static void FadeOut(this FrameworkElement element, TimeSpan duration = default)
    {
        if (duration == default)
            duration = TimeSpan.FromMilliseconds(250);

        var animation = new DoubleAnimation
        {
            From = element.Opacity,
            To = 0,
            Duration = duration,
            EasingFunction = new CubicEase { EasingMode = EasingMode.EaseIn }
        };

        element.BeginAnimation(UIElement.OpacityProperty, animation);
    }

    /// <summary>
    /// Animation d'entrée par la gauche
    /// </summary>
    public static void SlideInFromLeft(this FrameworkElement element, TimeSpan duration = default)
    {
        if (duration == default)
            duration = TimeSpan.FromMilliseconds(300);

        // The offset is the element's current rendered width, so an element not yet laid out has
        // width 0 and does not visibly move. Assigning a new transform discards any
        // RenderTransform the element already had.
        var transform = new TranslateTransform(-element.ActualWidth, 0);
        element.RenderTransform = transform;

        var animation = new DoubleAnimation
        {
            From = -element.ActualWidth,
            To = 0,
            Duration = duration,
            EasingFunction = new CubicEase { EasingMode = EasingMode.EaseOut }
        };

        transform.BeginAnimation(TranslateTransform.XProperty, animation);
    }

    /// <summary>
    /// Animation d'entrée par la droite
    /// </summary>
    public static void SlideInFromRight(this FrameworkElement element, TimeSpan duration = default)
    {
        if (duration == default)
            duration = TimeSpan.FromMilliseconds(300);

        // Same as SlideInFromLeft, but the element starts one width to the right: a 200-pixel-wide
        // element moves from X = 200 to 0.
        var transform = new TranslateTransform(element.ActualWidth, 0);
        element.RenderTransform = transform;

        var animation = new DoubleAnimation
        {
            From = element.ActualWidth,
            To = 0,
            Duration = duration,
            EasingFunction = new CubicEase { EasingMode = EasingMode.EaseOut }
        };

        transform.BeginAnimation(TranslateTransform.XProperty, animation);
    }

    /// <summary>
    /// Animation de mise à l'échelle (zoom in)
    /// </summary>
    public static void ScaleIn(this FrameworkElement element, TimeSpan duration = default)
    {
        if (duration == default)
            duration = TimeSpan.FromMilliseconds(250);

        // The scale center is fixed at half the current rendered size, so the element grows about
        // its middle. It does not follow later size changes during the animation.
        var transform = new ScaleTransform(0.8, 0.8, element.ActualWidth / 2, element.ActualHeight / 2);
        element.RenderTransform = transform;
        element.Opacity = 0;

        var scaleAnimation = new DoubleAnimation
        {
            From = 0.8,
            To = 1.0,
            Duration = duration,
            EasingFunction = new BackEase { EasingMode = EasingMode.EaseOut, Amplitude = 0.3 }
        };

        var opacityAnimation = new DoubleAnimation
        {
            From = 0,
            To = 1,
            Duration = duration
        };

        // One animation object drives both axes, so width and height scale together on the same
        // timeline as the fade.
        transform.BeginAnimation(ScaleTransform.ScaleXProperty, scaleAnimation);
        transform.BeginAnimation(ScaleTransform.ScaleYProperty, scaleAnimation);
        element.BeginAnimation(UIElement.OpacityProperty, opacityAnimation);
    }

    #endregion
}
