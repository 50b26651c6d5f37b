using System.Windows;
using TeldeVia.Interfaces;

namespace TeldeVia
{
    /// <summary>
    /// Small always-on-top view of the selected call: its resource, its timeline and buttons to move
    /// between calls or back to the full view. AudioControlWindow handles the buttons.
    /// </summary>
    public partial class MiniView : Window
    {
        /// <summary>
        /// False when the mini view was opened by a window message rather than the mini view
        /// button; the newest call is then selected as calls arrive.
        /// </summary>
        public bool _wasMiniViewButtonClicked;

        public MiniView(bool wasMiniViewButtonClicked, double? top, double? left)
        {
            InitializeComponent();
            _wasMiniViewButtonClicked = wasMiniViewButtonClicked;
            // A position saved from an earlier mini view is used again.
            if (top.HasValue && left.HasValue)
            {
                WindowStartupLocation = WindowStartupLocation.Manual;
                Top = top.Value;
                Left = left.Value;
            }
        }

        public void ShowWindow(bool wasMiniViewButtonClicked)
        {
            _wasMiniViewButtonClicked = wasMiniViewButtonClicked;
            Show();
            Activate();
        }

        public void SetResourceText(string resourceName)
        {
            ResourceText.Text = resourceName;
        }

        public void UpdateTimeLine(TimeLineEventArgs e)
        {
            TimeLineStart.Text = e.StartTime;
            TimeLineStop.Text = e.StopTime;
            TimeLineSlider.Value = e.SliderPosition;
        }

        /// <summary>
        /// Back to the full view: the mini view is hidden, so its position is kept for next time.
        /// </summary>
        private void FullViewButton_Click(object sender, RoutedEventArgs e)
        {
            Hide();
        }
    }
}
