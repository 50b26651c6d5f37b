/*
 * Shows a TimeSpan as hh:mm:ss text in a monospaced font. Setting Time runs the dependency
 * property's change callback, which rewrites the inherited Text, so a binding and a direct
 * assignment update the display the same way.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace TeldeViaGUILib
{
    /// <summary>
    /// Digital clock display: shows Time as hours, minutes and seconds.
    /// </summary>
    public class CPDigitalClock : TextBlock
    {
        public static readonly DependencyProperty TimeProperty =
            DependencyProperty.Register("Time", typeof(TimeSpan), typeof(CPDigitalClock),
                new PropertyMetadata(TimeSpan.Zero, OnTimeChanged));

        public CPDigitalClock()
        {
            FontFamily = new FontFamily("Consolas");
            FontSize = 24;
            Text = Format(TimeSpan.Zero);
        }

        public TimeSpan Time
        {
            get { return (TimeSpan)GetValue(TimeProperty); }
            set { SetValue(TimeProperty, value); }
        }

        private static void OnTimeChanged(DependencyObject clock, DependencyPropertyChangedEventArgs e)
        {
            ((CPDigitalClock)clock).Text = Format((TimeSpan)e.NewValue);
        }

        private static string Format(TimeSpan time)
        {
            // Only the hours component is shown, so whole days drop out: 1 day, 2 hours, 3 minutes
            // and 4 seconds displays as 02:03:04.
            return time.ToString(@"hh\:mm\:ss");
        }
    }
}
