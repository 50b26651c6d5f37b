using System.Windows;
using System.Windows.Media;

namespace Telranor.Wpf
{
    /// <summary>
    /// ImageButton provides content management of the Visual Button object.
    /// </summary>
    public class ImageButton
    {
        /// <summary>
        /// Provides access to the Content image property.
        /// </summary>
        /// <param name="obj">The button object.</param>
        /// <returns>The image to be used as the button content.</returns>
        public static ImageSource GetImage(DependencyObject obj)
        {
            // The cast expects an ImageSource or null. The property is registered with that type,
            // so SetValue rejects any other value.
            return (ImageSource)obj.GetValue(ImageProperty);
        }

        /// <summary>
        /// Sets the button content image.
        /// </summary>
        /// <param name="obj">The button object.</param>
        /// <param name="value">The image for the button.</param>
        public static void SetImage(DependencyObject obj, ImageSource value)
        {
            obj.SetValue(ImageProperty, value);
        }

        /// <summary>
        /// Provides access to the TextVisibility property.
        /// </summary>
        /// <param name="obj">The button object.</param>
        /// <returns>The visibility state of the button text.</returns>
        public static Visibility GetTextVisibility(DependencyObject obj) 
        {
            // GetValue never returns null here. An unset button yields the registered default,
            // Visible, so the unboxing cast always has a value.
            return (Visibility)obj.GetValue(TextVisibilityProperty);
        }

        /// <summary>
        /// Sets the title text visibility for the button object.
        /// </summary>
        /// <param name="obj">The button object.</param>
        /// <param name="value">The visibility value to set for the button title text.</param>
        public static void SetTextVisibility(DependencyObject obj, Visibility value) 
        {
            obj.SetValue(TextVisibilityProperty, value);
        }

        /// <summary>
        /// XAML finds an attached property through a static Get/Set pair named after its registered
        /// name. Renaming ImageVisibility means changing both methods and the RegisterAttached
        /// string together.
        /// </summary>
        public static Visibility GetImageVisibility(DependencyObject obj) 
        {
            return (Visibility)obj.GetValue(ImageVisibilityProperty);
        }

        public static void SetImageVisibility(DependencyObject obj, Visibility value) 
        {
            obj.SetValue(ImageVisibilityProperty, value);
        }

        /// <summary>
        /// This class only stores the four Background images. Choosing among Up, Over, Down and Off
        /// is left to whatever style or template reads them.
        /// </summary>
        public static ImageSource GetBackgroundUp(DependencyObject obj) 
        {
            return (ImageSource)obj.GetValue(BackgroundUpProperty);
        }

        public static void SetBackgroundUp(DependencyObject obj, ImageSource value) 
        {
            obj.SetValue(BackgroundUpProperty, value);
        }

        public static ImageSource GetBackgroundOver(DependencyObject obj) 
        {
            return (ImageSource)obj.GetValue(BackgroundOverProperty);
        }

        public static void SetBackgroundOver(DependencyObject obj, ImageSource value) 
        {
            obj.SetValue(BackgroundOverProperty, value);
        }

        public static ImageSource GetBackgroundDown(DependencyObject obj) 
        {
            return (ImageSource)obj.GetValue(BackgroundDownProperty);
        }

        public static void SetBackgroundDown(DependencyObject obj, ImageSource value) 
        {
            obj.SetValue(BackgroundDownProperty, value);
        }

        public static ImageSource GetBackgroundOff(DependencyObject obj) 
        {
            return (ImageSource)obj.GetValue(BackgroundOffProperty);
        }

        public static void SetBackgroundOff(DependencyObject obj, ImageSource value) 
        {
            obj.SetValue(BackgroundOffProperty, value);
        }


        /// <summary>
        /// Attached property for the Current content image. This property represents the current state of the button.
        /// </summary>
        public static readonly DependencyProperty ImageProperty =
            DependencyProperty.RegisterAttached("Image", typeof(ImageSource), typeof(ImageButton), new UIPropertyMetadata(null));

        /// <summary>
        /// Attached property for the TextVisibility property. This property represents the visibility state of the button title text.
        /// </summary>
        public static readonly DependencyProperty TextVisibilityProperty =
            DependencyProperty.RegisterAttached("TextVisibility", typeof(Visibility), typeof(ImageButton), new UIPropertyMetadata(Visibility.Visible));

        /// <summary>
        /// The default is Visible, matching TextVisibility, so a button with neither property set
        /// shows both its image and its text.
        /// </summary>
        public static readonly DependencyProperty ImageVisibilityProperty =
            DependencyProperty.RegisterAttached("ImageVisibility", typeof(Visibility), typeof(ImageButton), new UIPropertyMetadata(Visibility.Visible));

        /// <summary>
        /// All image defaults are null. Reading an unset Background state gives no image; it does
        /// not fall back to BackgroundUp.
        /// </summary>
        public static readonly DependencyProperty BackgroundUpProperty =
            DependencyProperty.RegisterAttached("BackgroundUp", typeof(ImageSource), typeof(ImageButton), new UIPropertyMetadata(null));

        public static readonly DependencyProperty BackgroundOverProperty =
            DependencyProperty.RegisterAttached("BackgroundOver", typeof(ImageSource), typeof(ImageButton), new UIPropertyMetadata(null));

        public static readonly DependencyProperty BackgroundDownProperty =
            DependencyProperty.RegisterAttached("BackgroundDown", typeof(ImageSource), typeof(ImageButton), new UIPropertyMetadata(null));

        public static readonly DependencyProperty BackgroundOffProperty =
            DependencyProperty.RegisterAttached("BackgroundOff", typeof(ImageSource), typeof(ImageButton), new UIPropertyMetadata(null));
    }
}
