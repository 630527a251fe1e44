/*
 * Animates a Material Design Elevation value by handing the work to an inner Int32Animation. The
 * From and To dependency properties push their values, cast to int, into that inner animation
 * through their change callbacks. On each frame the inner animation's interpolated integer is cast
 * back to Elevation. Timing comes from the clock WPF passes to GetCurrentValue, so only From and
 * To need to be mirrored.
 */
using MaterialDesignThemes.Wpf;
using System;
using System.Windows;
using System.Windows.Media.Animation;

namespace QuaveRix.Controls
{
    public class ElevationAnimation : AnimationTimeline
    {
        public static readonly DependencyProperty FromProperty =
                    DependencyProperty.Register(nameof(From), typeof(Elevation), typeof(ElevationAnimation),
                        new PropertyMetadata(Elevation.Dp0, FromPropertyChanged));

        /// <summary>
        /// Performs the interpolation. Its From and To stay null until the matching property
        /// actually changes, because WPF raises no change callback for a metadata default value.
        /// </summary>
        private readonly Int32Animation int32Animation = new Int32Animation();

        public static readonly DependencyProperty ToProperty =
                            DependencyProperty.Register(nameof(To), typeof(Elevation), typeof(ElevationAnimation),
                                new PropertyMetadata(Elevation.Dp0, ToPropertyChanged));

        /// <summary>
        /// Freezable cloning needs a fresh instance of the concrete type.
        /// </summary>
        protected override Freezable CreateInstanceCore() => new ElevationAnimation();

        public override Type TargetPropertyType => typeof(Elevation);

        public override object GetCurrentValue(object defaultOriginValue, object defaultDestinationValue, AnimationClock animationClock) =>
            (Elevation)int32Animation.GetCurrentValue(defaultOriginValue, defaultDestinationValue, animationClock);

        private static void FromPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is ElevationAnimation animation)
            {
                animation.int32Animation.From = (int)(Elevation)e.NewValue;
            }
        }

        public Elevation From
        {
            get => (Elevation)GetValue(FromProperty);
            set => SetValue(FromProperty, value);
        }

        private static void ToPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is ElevationAnimation animation)
            {
                animation.int32Animation.To = (int)(Elevation)e.NewValue;
            }
        }

        public Elevation To
        {
            get => (Elevation)GetValue(ToProperty);
            set => SetValue(ToProperty, value);
        }
    }
}
