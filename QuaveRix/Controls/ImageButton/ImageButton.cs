/*
 * A Button subclass with three Uri properties for normal, mouse-over and pressed images, all null
 * by default. The static constructor registers them and overrides the default style key, so WPF
 * looks up a theme style keyed by ImageButton rather than Button's.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace QuaveRix.Controls.ImageButton
{
    public class ImageButton : Button
    {
        public static readonly DependencyProperty NormalImageProperty;
        public static readonly DependencyProperty MouseOverImageProperty;
        public static readonly DependencyProperty PressedImageProperty;

        static ImageButton()
        {
            NormalImageProperty = DependencyProperty.Register(nameof(NormalImage), typeof(Uri), typeof(ImageButton));
            MouseOverImageProperty = DependencyProperty.Register(nameof(MouseOverImage), typeof(Uri), typeof(ImageButton),
                new FrameworkPropertyMetadata((Uri)null));

            PressedImageProperty = DependencyProperty.Register(nameof(PressedImage), typeof(Uri), typeof(ImageButton));

            // Without this override the control would keep Button's default style and template,
            // and a template bound to these properties would not apply.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ImageButton),
                new FrameworkPropertyMetadata(typeof(ImageButton)));
        }

        public Uri PressedImage
        {
            get => (Uri)GetValue(PressedImageProperty);
            set => SetValue(PressedImageProperty, value);
        }

        public Uri MouseOverImage
        {
            get => (Uri)GetValue(MouseOverImageProperty);
            set => SetValue(MouseOverImageProperty, value);
        }

        public Uri NormalImage
        {
            get => (Uri)GetValue(NormalImageProperty);
            set => SetValue(NormalImageProperty, value);
        }
    }
}
