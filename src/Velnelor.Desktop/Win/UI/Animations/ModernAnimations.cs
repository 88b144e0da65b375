/*
 * Builds WPF animations for opacity, scale, translation, rotation and colour, and wraps each one
 * in a Task that finishes when the animation does, so callers can await a transition or run
 * several at once with Task.WhenAll. Each public method picks a duration and easing, falling back
 * to the shared constants. It then makes sure the element carries a TransformGroup holding scale,
 * translate and rotate transforms through EnsureRenderTransform, and starts one animation per
 * property through AnimateAsync. AnimateAsync keeps a shared table of the pending task for each
 * target and property, so a newer animation on the same property completes the older task instead
 * of leaving it waiting. Pulses run as a Storyboard outside that table, and spinning is started
 * and stopped directly with no task.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace Velnelor.Desktop.Win.UI.Animations;

/// <summary>
/// Provides modern UI animations and transitions.
/// </summary>
public static class ModernAnimations
{
    #region Duration Constants

    /// <summary>
    /// Fast animation duration (150ms).
    /// </summary>
    public static readonly TimeSpan FastDuration = TimeSpan.FromMilliseconds(150);

    /// <summary>
    /// Medium animation duration (250ms).
    /// </summary>
    public static readonly TimeSpan MediumDuration = TimeSpan.FromMilliseconds(250);

    /// <summary>
    /// Slow animation duration (350ms).
    /// </summary>
    public static readonly TimeSpan SlowDuration = TimeSpan.FromMilliseconds(350);

    /// <summary>
    /// Extra slow animation duration (500ms).
    /// </summary>
    public static readonly TimeSpan ExtraSlowDuration = TimeSpan.FromMilliseconds(500);

    #endregion

    #region Easing Functions

    /// <summary>
    /// Standard easing function.
    /// </summary>
    public static readonly IEasingFunction StandardEasing = new CubicEase { EasingMode = EasingMode.EaseInOut };

    /// <summary>
    /// Deceleration easing function (fast start, slow end).
    /// </summary>
    public static readonly IEasingFunction DecelerateEasing = new CubicEase { EasingMode = EasingMode.EaseOut };

    /// <summary>
    /// Acceleration easing function (slow start, fast end).
    /// </summary>
    public static readonly IEasingFunction AccelerateEasing = new CubicEase { EasingMode = EasingMode.EaseIn };

    /// <summary>
    /// Bounce easing function.
    /// </summary>
    public static readonly IEasingFunction BounceEasing = new BackEase { EasingMode = EasingMode.EaseOut, Amplitude = 0.3 };

    /// <summary>
    /// Elastic easing function.
    /// </summary>
    public static readonly IEasingFunction ElasticEasing = new ElasticEase { EasingMode = EasingMode.EaseOut, Oscillations = 1, Springiness = 3 };

    #endregion

    #region Fade Animations

    /// <summary>
    /// Fades in an element.
    /// </summary>
    public static Task FadeInAsync(FrameworkElement element, TimeSpan? duration = null, IEasingFunction? easingFunction = null)
    {
        // A null duration or easing selects the class defaults, so a plain call fades in over 250
        // ms with the decelerating curve.
        var dur = duration ?? MediumDuration;
        var easing = easingFunction ?? DecelerateEasing;

        // Starting From the current Opacity, which reads the animated value while another
        // animation holds it, lets a fade-in take over from a half-finished fade-out without a
        // jump.
        var animation = new DoubleAnimation
        {
            From = element.Opacity,
            To = 1.0,
            Duration = dur,
            EasingFunction = easing
        };

        // The task from AnimateAsync is returned as is; it completes when opacity reaches 1.0, or
        // early when another opacity animation on this element replaces it.
        return AnimateAsync(element, UIElement.OpacityProperty, animation);
    }

    /// <summary>
    /// Fades out an element.
    /// </summary>
    public static Task FadeOutAsync(FrameworkElement element, TimeSpan? duration = null, IEasingFunction? easingFunction = null)
    {
        var dur = duration ?? MediumDuration;
        // Fading out accelerates by default, so it starts slowly and ends fast.
        var easing = easingFunction ?? AccelerateEasing;

        var animation = new DoubleAnimation
        {
            From = element.Opacity,
            To = 0.0,
            Duration = dur,
            EasingFunction = easing
        };

        // The animation holds its end value, so Opacity stays 0 afterwards; Visibility is not
        // touched, and the element keeps its layout space.
        return AnimateAsync(element, UIElement.OpacityProperty, animation);
    }

    /// <summary>
    /// Cross-fades between two elements.
    /// </summary>
    public static async Task CrossFadeAsync(FrameworkElement fadeOut, FrameworkElement fadeIn, TimeSpan? duration = null)
    {
        // Both halves get the same duration so they finish together, but each keeps its own
        // default easing: accelerate for the outgoing element and decelerate for the incoming one.
        var dur = duration ?? MediumDuration;
        
        // Both tasks are started before either is awaited, so the two fades run at the same time
        // rather than one after the other.
        var fadeOutTask = FadeOutAsync(fadeOut, dur);
        var fadeInTask = FadeInAsync(fadeIn, dur);

        await Task.WhenAll(fadeOutTask, fadeInTask);
    }

    #endregion

    #region Scale Animations

    /// <summary>
    /// Scales in an element (grow from small to normal).
    /// </summary>
    public static async Task ScaleInAsync(FrameworkElement element, TimeSpan? duration = null, IEasingFunction? easingFunction = null)
    {
        var dur = duration ?? MediumDuration;
        // The default BackEase overshoots past 1.0 and then settles back, giving the slight pop.
        var easing = easingFunction ?? BounceEasing;

        // This overload still adds translate and rotate transforms to the group when they are
        // missing; only the scale transform is used here.
        EnsureRenderTransform(element, out var scaleTransform);

        // Scale and opacity start from fixed values, 0.8 and 0, rather than the current ones, so
        // calling this on an element already shown makes it jump back to small and transparent
        // first.
        var scaleXAnimation = new DoubleAnimation
        {
            From = 0.8,
            To = 1.0,
            Duration = dur,
            EasingFunction = easing
        };

        var scaleYAnimation = new DoubleAnimation
        {
            From = 0.8,
            To = 1.0,
            Duration = dur,
            EasingFunction = easing
        };

        // Opacity ignores the caller's easing and always decelerates, so an overshooting curve
        // such as the default BackEase cannot push opacity above 1.
        var opacityAnimation = new DoubleAnimation
        {
            From = 0.0,
            To = 1.0,
            Duration = dur,
            EasingFunction = DecelerateEasing
        };

        // Each of the three animations gets its own pending entry, keyed by the ScaleTransform for
        // the two axes and by the element for opacity.
        var scaleXTask = AnimateAsync(scaleTransform, ScaleTransform.ScaleXProperty, scaleXAnimation);
        var scaleYTask = AnimateAsync(scaleTransform, ScaleTransform.ScaleYProperty, scaleYAnimation);
        var opacityTask = AnimateAsync(element, UIElement.OpacityProperty, opacityAnimation);

        await Task.WhenAll(scaleXTask, scaleYTask, opacityTask);
    }

    /// <summary>
    /// Scales out an element (shrink and fade).
    /// </summary>
    public static async Task ScaleOutAsync(FrameworkElement element, TimeSpan? duration = null, IEasingFunction? easingFunction = null)
    {
        var dur = duration ?? MediumDuration;
        var easing = easingFunction ?? AccelerateEasing;

        EnsureRenderTransform(element, out var scaleTransform);

        // Starting From the current scale lets a scale-out that interrupts a scale-in shrink from
        // wherever that got to.
        var scaleXAnimation = new DoubleAnimation
        {
            From = scaleTransform.ScaleX,
            To = 0.8,
            Duration = dur,
            EasingFunction = easing
        };

        var scaleYAnimation = new DoubleAnimation
        {
            From = scaleTransform.ScaleY,
            To = 0.8,
            Duration = dur,
            EasingFunction = easing
        };

        // Unlike ScaleInAsync, opacity here follows the same easing as the scale.
        var opacityAnimation = new DoubleAnimation
        {
            From = element.Opacity,
            To = 0.0,
            Duration = dur,
            EasingFunction = easing
        };

        var scaleXTask = AnimateAsync(scaleTransform, ScaleTransform.ScaleXProperty, scaleXAnimation);
        var scaleYTask = AnimateAsync(scaleTransform, ScaleTransform.ScaleYProperty, scaleYAnimation);
        var opacityTask = AnimateAsync(element, UIElement.OpacityProperty, opacityAnimation);

        await Task.WhenAll(scaleXTask, scaleYTask, opacityTask);
    }

    /// <summary>
    /// Pulses an element (scale up and back).
    /// </summary>
    public static Task PulseAsync(FrameworkElement element, double scale = 1.1, TimeSpan? duration = null)
    {
        var dur = duration ?? FastDuration;
        EnsureRenderTransform(element, out var scaleTransform);

        // The Storyboard runs both axes together but goes around AnimateAsync, so
        // PendingAnimations holds no entry for a pulse.
        var animationGroup = new Storyboard();
        
        var scaleXAnimation = new DoubleAnimationUsingKeyFrames();
        // Three key frames: the current scale at time zero, the peak at half the duration, and 1.0
        // at the end. With the 150 ms default and scale 1.1, the element grows to 1.1 by 75 ms and
        // is back at 1.0 at 150 ms.
        scaleXAnimation.KeyFrames.Add(new EasingDoubleKeyFrame(scaleTransform.ScaleX, KeyTime.FromTimeSpan(TimeSpan.Zero)));
        scaleXAnimation.KeyFrames.Add(new EasingDoubleKeyFrame(scale, KeyTime.FromTimeSpan(TimeSpan.FromTicks(dur.Ticks / 2))) { EasingFunction = DecelerateEasing });
        // The last frame is fixed at 1.0, not at the starting scale, so an element scaled to
        // something else ends the pulse at 1.0.
        scaleXAnimation.KeyFrames.Add(new EasingDoubleKeyFrame(1.0, KeyTime.FromTimeSpan(dur)) { EasingFunction = AccelerateEasing });

        var scaleYAnimation = new DoubleAnimationUsingKeyFrames();
        scaleYAnimation.KeyFrames.Add(new EasingDoubleKeyFrame(scaleTransform.ScaleY, KeyTime.FromTimeSpan(TimeSpan.Zero)));
        scaleYAnimation.KeyFrames.Add(new EasingDoubleKeyFrame(scale, KeyTime.FromTimeSpan(TimeSpan.FromTicks(dur.Ticks / 2))) { EasingFunction = DecelerateEasing });
        scaleYAnimation.KeyFrames.Add(new EasingDoubleKeyFrame(1.0, KeyTime.FromTimeSpan(dur)) { EasingFunction = AccelerateEasing });

        // Storyboard children need an explicit target and property path, because the storyboard,
        // not the transform itself, starts them.
        Storyboard.SetTarget(scaleXAnimation, scaleTransform);
        Storyboard.SetTargetProperty(scaleXAnimation, new PropertyPath(ScaleTransform.ScaleXProperty));
        Storyboard.SetTarget(scaleYAnimation, scaleTransform);
        Storyboard.SetTargetProperty(scaleYAnimation, new PropertyPath(ScaleTransform.ScaleYProperty));

        animationGroup.Children.Add(scaleXAnimation);
        animationGroup.Children.Add(scaleYAnimation);

        // The task completes on the storyboard's Completed event.
        return AnimateStoryboardAsync(animationGroup);
    }

    #endregion

    #region Slide Animations

    /// <summary>
    /// Slides an element in from the left.
    /// </summary>
    public static async Task SlideInFromLeftAsync(FrameworkElement element, double distance = 0, TimeSpan? duration = null, IEasingFunction? easingFunction = null)
    {
        // A distance of 0 means the element's own rendered width; a 300 px wide element starts at
        // X = -300 and moves to 0. Before layout ActualWidth is 0, so there is no movement and
        // only the fade shows.
        var actualDistance = distance == 0 ? element.ActualWidth : distance;
        var dur = duration ?? MediumDuration;
        var easing = easingFunction ?? DecelerateEasing;

        // Only the translate transform is used; the discard still leaves a scale transform in the
        // group.
        EnsureRenderTransform(element, out _, out var translateTransform);

        // Only X is animated, so any existing Y offset stays. A negative distance reverses the
        // direction of travel.
        var translateAnimation = new DoubleAnimation
        {
            From = -actualDistance,
            To = 0,
            Duration = dur,
            EasingFunction = easing
        };

        var opacityAnimation = new DoubleAnimation
        {
            From = 0.0,
            To = 1.0,
            Duration = dur,
            EasingFunction = easing
        };

        // Both animations are started before the await, so the movement and the fade run together.
        var translateTask = AnimateAsync(translateTransform, TranslateTransform.XProperty, translateAnimation);
        var opacityTask = AnimateAsync(element, UIElement.OpacityProperty, opacityAnimation);

        await Task.WhenAll(translateTask, opacityTask);
    }

    /// <summary>
    /// Slides an element in from the right.
    /// </summary>
    public static async Task SlideInFromRightAsync(FrameworkElement element, double distance = 0, TimeSpan? duration = null, IEasingFunction? easingFunction = null)
    {
        // This mirrors the left slide but starts at +distance, to the right of the final position.
        var actualDistance = distance == 0 ? element.ActualWidth : distance;
        var dur = duration ?? MediumDuration;
        var easing = easingFunction ?? DecelerateEasing;

        EnsureRenderTransform(element, out _, out var translateTransform);

        var translateAnimation = new DoubleAnimation
        {
            From = actualDistance,
            To = 0,
            Duration = dur,
            EasingFunction = easing
        };

        var opacityAnimation = new DoubleAnimation
        {
            From = 0.0,
            To = 1.0,
            Duration = dur,
            EasingFunction = easing
        };

        var translateTask = AnimateAsync(translateTransform, TranslateTransform.XProperty, translateAnimation);
        var opacityTask = AnimateAsync(element, UIElement.OpacityProperty, opacityAnimation);

        await Task.WhenAll(translateTask, opacityTask);
    }

    /// <summary>
    /// Slides an element in from the top.
    /// </summary>
    public static async Task SlideInFromTopAsync(FrameworkElement element, double distance = 0, TimeSpan? duration = null, IEasingFunction? easingFunction = null)
    {
        // Vertical slides measure by ActualHeight; the negative From places the element above its
        // final spot.
        var actualDistance = distance == 0 ? element.ActualHeight : distance;
        var dur = duration ?? MediumDuration;
        var easing = easingFunction ?? DecelerateEasing;

        EnsureRenderTransform(element, out _, out var translateTransform);

        var translateAnimation = new DoubleAnimation
        {
            From = -actualDistance,
            To = 0,
            Duration = dur,
            EasingFunction = easing
        };

        var opacityAnimation = new DoubleAnimation
        {
            From = 0.0,
            To = 1.0,
            Duration = dur,
            EasingFunction = easing
        };

        // Only Y is animated, so any horizontal offset is kept.
        var translateTask = AnimateAsync(translateTransform, TranslateTransform.YProperty, translateAnimation);
        var opacityTask = AnimateAsync(element, UIElement.OpacityProperty, opacityAnimation);

        await Task.WhenAll(translateTask, opacityTask);
    }

    /// <summary>
    /// Slides an element in from the bottom.
    /// </summary>
    public static async Task SlideInFromBottomAsync(FrameworkElement element, double distance = 0, TimeSpan? duration = null, IEasingFunction? easingFunction = null)
    {
        // The element starts below its final spot by the distance; 0 again means ActualHeight.
        var actualDistance = distance == 0 ? element.ActualHeight : distance;
        var dur = duration ?? MediumDuration;
        var easing = easingFunction ?? DecelerateEasing;

        EnsureRenderTransform(element, out _, out var translateTransform);

        var translateAnimation = new DoubleAnimation
        {
            From = actualDistance,
            To = 0,
            Duration = dur,
            EasingFunction = easing
        };

        var opacityAnimation = new DoubleAnimation
        {
            From = 0.0,
            To = 1.0,
            Duration = dur,
            EasingFunction = easing
        };

        var translateTask = AnimateAsync(translateTransform, TranslateTransform.YProperty, translateAnimation);
        var opacityTask = AnimateAsync(element, UIElement.OpacityProperty, opacityAnimation);

        await Task.WhenAll(translateTask, opacityTask);
    }

    #endregion

    #region Rotation Animations

    /// <summary>
    /// Rotates an element by the specified angle.
    /// </summary>
    public static Task RotateAsync(FrameworkElement element, double fromAngle, double toAngle, TimeSpan? duration = null, IEasingFunction? easingFunction = null)
    {
        var dur = duration ?? MediumDuration;
        var easing = easingFunction ?? StandardEasing;

        // Only the rotate transform is used, but scale and translate are still created when they
        // are missing.
        EnsureRenderTransform(element, out _, out _, out var rotateTransform);

        // The rotation starts From fromAngle rather than the current Angle, so the caller decides
        // any jump. Angles are in degrees and not wrapped, so 0 to 720 turns twice.
        var rotationAnimation = new DoubleAnimation
        {
            From = fromAngle,
            To = toAngle,
            Duration = dur,
            EasingFunction = easing
        };

        return AnimateAsync(rotateTransform, RotateTransform.AngleProperty, rotationAnimation);
    }

    /// <summary>
    /// Starts a continuous spinning animation.
    /// </summary>
    public static void StartSpin(FrameworkElement element, TimeSpan duration, bool clockwise = true)
    {
        EnsureRenderTransform(element, out _, out _, out var rotateTransform);

        // With no easing the speed is constant; a 1 s duration turns the element 360 degrees each
        // second, and the negative target turns it counter-clockwise.
        var spinAnimation = new DoubleAnimation
        {
            From = 0,
            To = clockwise ? 360 : -360,
            Duration = duration,
            RepeatBehavior = RepeatBehavior.Forever
        };

        // The spin is started directly with BeginAnimation, so it has no task and no
        // PendingAnimations entry. With RepeatBehavior.Forever it never completes on its own, and
        // it replaces any running rotation animation on this transform.
        rotateTransform.BeginAnimation(RotateTransform.AngleProperty, spinAnimation);
    }

    /// <summary>
    /// Stops the spinning animation.
    /// </summary>
    public static void StopSpin(FrameworkElement element)
    {
        // Calling this on an element without a transform group still installs one.
        EnsureRenderTransform(element, out _, out _, out var rotateTransform);
        // Passing null removes the animation from Angle, so the element snaps back to the Angle
        // base value instead of stopping at its current angle.
        rotateTransform.BeginAnimation(RotateTransform.AngleProperty, null);
    }

    #endregion

    #region Color Animations

    /// <summary>
    /// Animates a color change.
    /// </summary>
    public static Task AnimateColorAsync(DependencyObject target, DependencyProperty property, Color fromColor, Color toColor, 
        TimeSpan? duration = null, IEasingFunction? easingFunction = null)
    {
        var dur = duration ?? MediumDuration;
        var easing = easingFunction ?? StandardEasing;

        // Both From and To are given explicitly, because the colours are supplied by the caller
        // rather than read from the target.
        var colorAnimation = new ColorAnimation
        {
            From = fromColor,
            To = toColor,
            Duration = dur,
            EasingFunction = easing
        };

        // The target must be an unfrozen animatable object; animating a frozen Freezable such as a
        // shared brush throws, which is why HighlightAsync swaps in a copy first.
        return AnimateAsync(target, property, colorAnimation);
    }

    /// <summary>
    /// Animates a background color change for background related elements.
    /// </summary>
    public static async Task HighlightAsync(FrameworkElement element, Color highlightColor, TimeSpan? duration = null)
    {
        // The duration covers the whole flash, and each half gets half of it.
        var actualDuration = duration ?? FastDuration;
        // This stays null when no solid background is found, and the method then returns without
        // animating.
        SolidColorBrush? originalBrush = null;
        
        // Find the element's background property
        if (element is Control control && control.Background is SolidColorBrush ctrlBrush)
        {
            // Control is tested first. An element that is neither a Control nor a Panel, or whose
            // background is not a SolidColorBrush, such as a gradient or a null background, is
            // left untouched.
            originalBrush = ctrlBrush;
            if (originalBrush.IsFrozen)
            {
                originalBrush = originalBrush.Clone();
                control.Background = originalBrush;
            }
        }
        else if (element is Panel panel && panel.Background is SolidColorBrush panelBrush)
        {
            // The same handling applies to a Panel's background.
            originalBrush = panelBrush;
            if (originalBrush.IsFrozen)
            {
                originalBrush = originalBrush.Clone();
                panel.Background = originalBrush;
            }
        }

        if (originalBrush != null)
        {
            // The colour is captured before animating so the second half returns to it. The brush
            // itself is animated, so every element sharing that brush flashes too; a frozen brush
            // is first replaced on the element by an unfrozen copy.
            var originalColor = originalBrush.Color;
            
            // With the 150 ms default, the colour moves to the highlight over 75 ms and back over
            // another 75 ms. The halves are awaited in turn, and the second replaces the first on
            // the same brush property.
            await AnimateColorAsync(originalBrush, SolidColorBrush.ColorProperty, originalColor, highlightColor, TimeSpan.FromTicks(actualDuration.Ticks / 2));
            // The second animation then holds the original colour, so a later direct change to the
            // brush's Color does not show while that animation holds it.
            await AnimateColorAsync(originalBrush, SolidColorBrush.ColorProperty, highlightColor, originalColor, TimeSpan.FromTicks(actualDuration.Ticks / 2));
        }
    }

    #endregion

    #region Custom Property Animations

    /// <summary>
    /// Reveals an element with a coordinated animation.
    /// </summary>
    public static async Task RevealAsync(FrameworkElement element, TimeSpan? duration = null)
    {
        var dur = duration ?? SlowDuration;

        // Start from slightly smaller and offset down
        element.Opacity = 0;
        // Opacity is zeroed before the element becomes visible, so it is not drawn at its old
        // opacity in between. These local values only show when no earlier animation is holding
        // the property.
        element.Visibility = Visibility.Visible;

        // Both transforms are returned here, and a rotate transform is also added when it is
        // missing.
        EnsureRenderTransform(element, out var scaleTransform, out var translateTransform);
        // The base values are set to the start pose: 80 % size and 20 units lower. The animations
        // below also begin from these same fixed values.
        scaleTransform.ScaleX = 0.8;
        scaleTransform.ScaleY = 0.8;
        translateTransform.Y = 20;

        // All four animations share the duration and curve and are started together, so the
        // element grows, rises and fades in as one motion.
        var opacityTask = AnimateAsync(element, UIElement.OpacityProperty, new DoubleAnimation
        {
            From = 0,
            To = 1,
            Duration = dur,
            EasingFunction = DecelerateEasing
        });

        var scaleXTask = AnimateAsync(scaleTransform, ScaleTransform.ScaleXProperty, new DoubleAnimation
        {
            From = 0.8,
            To = 1,
            Duration = dur,
            EasingFunction = DecelerateEasing
        });

        var scaleYTask = AnimateAsync(scaleTransform, ScaleTransform.ScaleYProperty, new DoubleAnimation
        {
            From = 0.8,
            To = 1,
            Duration = dur,
            EasingFunction = DecelerateEasing
        });

        var translateTask = AnimateAsync(translateTransform, TranslateTransform.YProperty, new DoubleAnimation
        {
            From = 20,
            To = 0,
            Duration = dur,
            EasingFunction = DecelerateEasing
        });

        // The await ends when all four finish or are replaced by later animations on the same
        // properties.
        await Task.WhenAll(opacityTask, scaleXTask, scaleYTask, translateTask);
    }

    /// <summary>
    /// Hides an element with a coordinated animation.
    /// </summary>
    public static async Task HideAsync(FrameworkElement element, TimeSpan? duration = null)
    {
        // Hiding uses the medium duration, shorter than the slow default of RevealAsync.
        var dur = duration ?? MediumDuration;

        EnsureRenderTransform(element, out var scaleTransform, out var translateTransform);

        // All four start from current values, so a hide that interrupts a reveal continues from
        // the present pose. They end at the same pose RevealAsync starts from.
        var opacityTask = AnimateAsync(element, UIElement.OpacityProperty, new DoubleAnimation
        {
            From = element.Opacity,
            To = 0,
            Duration = dur,
            EasingFunction = AccelerateEasing
        });

        var scaleXTask = AnimateAsync(scaleTransform, ScaleTransform.ScaleXProperty, new DoubleAnimation
        {
            From = scaleTransform.ScaleX,
            To = 0.8,
            Duration = dur,
            EasingFunction = AccelerateEasing
        });

        var scaleYTask = AnimateAsync(scaleTransform, ScaleTransform.ScaleYProperty, new DoubleAnimation
        {
            From = scaleTransform.ScaleY,
            To = 0.8,
            Duration = dur,
            EasingFunction = AccelerateEasing
        });

        var translateTask = AnimateAsync(translateTransform, TranslateTransform.YProperty, new DoubleAnimation
        {
            From = translateTransform.Y,
            To = 20,
            Duration = dur,
            EasingFunction = AccelerateEasing
        });

        // A replaced animation completes its task early with false, so this await also returns
        // when another call takes over any of these properties.
        await Task.WhenAll(opacityTask, scaleXTask, scaleYTask, translateTask);
        
        // Hidden keeps the element's layout space, unlike Collapsed. The held end values leave it
        // at opacity 0 and scale 0.8 if it is shown again without RevealAsync.
        element.Visibility = Visibility.Hidden;
    }

    #endregion

    #region Helper Methods

    /// <summary>
    /// This maps each target and property pair to the completion source of its most recent
    /// AnimateAsync call. The entry is overwritten when a newer call starts and removed when that
    /// call's animation completes.
    /// </summary>
    private static readonly Dictionary<(DependencyObject, DependencyProperty), TaskCompletionSource<bool>> PendingAnimations = new();

    /// <summary>
    /// The shorter overloads hand back fewer transforms, but all of them make sure all three
    /// transforms exist.
    /// </summary>
    private static void EnsureRenderTransform(FrameworkElement element, out ScaleTransform scaleTransform)
    {
        EnsureRenderTransform(element, out scaleTransform, out _, out _);
    }

    private static void EnsureRenderTransform(FrameworkElement element, out ScaleTransform scaleTransform, out TranslateTransform translateTransform)
    {
        EnsureRenderTransform(element, out scaleTransform, out translateTransform, out _);
    }

    private static void EnsureRenderTransform(FrameworkElement element, out ScaleTransform scaleTransform, out TranslateTransform translateTransform, out RotateTransform rotateTransform)
    {
        // Any RenderTransform that is not a TransformGroup, including a single transform set
        // elsewhere, is replaced, and its effect is lost.
        var transformGroup = element.RenderTransform as TransformGroup;

        if (transformGroup == null)
        {
            transformGroup = new TransformGroup();
            element.RenderTransform = transformGroup;
            // A centre origin makes scale and rotation act around the middle of the element rather
            // than its top-left corner. The origin is set only when the group is created, so an
            // origin already on an existing group is kept.
            element.RenderTransformOrigin = new Point(0.5, 0.5);
        }

        // The first child of each type is reused; any further children of the same type stay in
        // the group and are not animated.
        scaleTransform = transformGroup.Children.OfType<ScaleTransform>().FirstOrDefault();
        if (scaleTransform == null)
        {
            scaleTransform = new ScaleTransform();
            // On a fresh group the children are appended as scale, then translate, then rotate. A
            // TransformGroup applies them in that order, so the translation is not scaled.
            transformGroup.Children.Add(scaleTransform);
        }

        translateTransform = transformGroup.Children.OfType<TranslateTransform>().FirstOrDefault();
        if (translateTransform == null)
        {
            translateTransform = new TranslateTransform();
            transformGroup.Children.Add(translateTransform);
        }

        rotateTransform = transformGroup.Children.OfType<RotateTransform>().FirstOrDefault();
        if (rotateTransform == null)
        {
            rotateTransform = new RotateTransform();
            transformGroup.Children.Add(rotateTransform);
        }
    }

    /// <summary>
    /// Returns a task that completes when the animation's Completed event fires. BeginAnimation
    /// replaces any running animation on the same property, and a replaced animation may never
    /// raise Completed, so the task of a replaced animation is completed when it is replaced.
    /// </summary>
    private static Task AnimateAsync(DependencyObject target, DependencyProperty property, AnimationTimeline animation)
    {
        // The result is true when the animation runs to completion and false when a later call
        // replaces it.
        var tcs = new TaskCompletionSource<bool>();

        // DependencyObject compares by reference, so the key matches the same object instance and
        // property.
        var key = (target, property);
        if (PendingAnimations.TryGetValue(key, out var previous))
        {
            // TrySetResult leaves an already finished task unchanged.
            previous.TrySetResult(false);
        }
        PendingAnimations[key] = tcs;

        // The handler is attached before BeginAnimation so it is in place before the animation can
        // finish. A timeline object must not be reused.
        animation.Completed += (s, e) =>
        {
            // The entry is removed only while it still belongs to this call; if a newer animation
            // holds the slot, that entry stays for the newer animation's own Completed handler.
            if (PendingAnimations.TryGetValue(key, out var current) && current == tcs)
            {
                PendingAnimations.Remove(key);
            }
            // If a replacement has already completed this task with false, the result stays false.
            tcs.TrySetResult(true);
        };

        // Freezables such as brushes and transforms are Animatable, and elements take the
        // UIElement branch.
        if (target is Animatable animatable)
        {
            animatable.BeginAnimation(property, animation);
        }
        else if (target is UIElement uiElement)
        {
            uiElement.BeginAnimation(property, animation);
        }
        else
        {
            ((Animatable)target).BeginAnimation(property, animation);
        }

        // The task is returned as a plain Task, so callers of the public methods do not see the
        // true or false result.
        return tcs.Task;
    }

    /// <summary>
    /// This is the Storyboard counterpart of AnimateAsync and keeps no table entry.
    /// </summary>
    private static Task AnimateStoryboardAsync(Storyboard storyboard)
    {
        var tcs = new TaskCompletionSource<bool>();

        // Each pulse builds a new storyboard and begins it once, so this handler sets the result a
        // single time.
        storyboard.Completed += (s, e) => tcs.SetResult(true);
        storyboard.Begin();

        return tcs.Task;
    }

    #endregion
}
