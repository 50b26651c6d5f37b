namespace TeldeVia
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Globalization;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Input;
    using System.Windows.Media.Imaging;
    using NAudio.Wave;
    using TeldeVia.Interfaces;
    using GDPrinterWrapper;

    /// <summary>
    /// Audio control user control GUI logic
    /// </summary>
    public partial class AudioControlWindow
    {
        /// <summary>
        /// AudioController singleton
        /// </summary>
        private AudioController _controller;

        /// <summary>
        /// Instantiate weather slider is being dragged
        /// </summary>
        private bool _timeLineSliderDragging;

        /// <summary>
        /// Gets the CallList item collection
        /// </summary>
        public ObservableCollection<CallListItem> CallListCollection
        {
            get => this._CallListCollection;
            set => this._CallListCollection = value;
        }
        private ObservableCollection<CallListItem> _CallListCollection = new ObservableCollection<CallListItem>();

        /// <summary>
        /// Window for info text possibility
        /// </summary>
        private InfoWindow _infoWindow;

        /// <summary>
        /// Window for the miniview
        /// </summary>
        private MiniView _miniViewWindow;

        /// <summary>
        /// GD printer interface
        /// </summary>
        private GDPrinterInterface _GDPrinterInterface;

        /// <summary>
        /// Gets the synched printer list
        /// </summary>
        public PrinterCollection PrinterList => _printerList;

        /// <summary>
        /// synched printer list
        /// </summary>
        private PrinterCollection _printerList;

        /// <summary>
        /// If GD printer interface is initialized
        /// </summary>
        private bool _GDPrinterInterfaceIsInitialized;

        /// <summary>
        /// Set to "handle" the miniview toggle
        /// </summary>
        public delegate void BoolEventHandler(bool success);

        /// <summary>
        /// Triggered by the Miniview being opened or closed
        /// </summary>
        public event BoolEventHandler MiniModeChanged;

        /// <summary>
        /// Left position of the miniview when closed
        /// </summary>
        private double? _miniViewLeft;

        /// <summary>
        /// Top position of the miniview when closed
        /// </summary>
        private double? _miniViewTop;

        /// <summary>
        /// Initializes a new instance of the <see cref="AudioControlWindow"/> class.
        /// </summary>
        public AudioControlWindow()
        {
            this.InitializeComponent();
            _controller = AudioController.Instance;
            _controller.AudioPositionUpdate += this.AudioController_PositionUpdate;
            _controller.RemoveCallListItem += AudioController_RemoveCallListItem;
            _controller.UpdateCallListItem += AudioController_UpdateCallListItem;
            _controller.UpdateTimeLine += AudioController_UpdateTimeLine;
            _controller.CallExportStatus += AudioController_CallExportStatus;
            _controller.InfoMessage += AudioController_InfoMessage;
            _controller.UpdateCallListSelection += AudioController_UpdateCallListSelection;
            _controller.AudioPlayerStatus += _controller_AudioPlayerStatus;
            _controller.AudioStepTime += _controller_AudioStepTime;
            _controller.AudioSpeedChanged += _controller_AudioSpeedChanged;
            // Raised after the handlers above are attached, so the step-time labels are filled
            // straight away.
            _controller.InvokeAudioStepTime();

            this.LoadExpression();

            // The template has to be applied here for PART_Track to exist in the constructor;
            // before Loaded, FindName would otherwise find nothing.
            this.TimeLineSlider.ApplyTemplate();
            (this.TimeLineSlider.Template.FindName("PART_Track", this.TimeLineSlider) as Track).Thumb.MouseEnter += TimeLineSlider_MouseEnter;

            this.IsVisibleChanged += this.AudioControlWindow_IsVisibleChanged;
        }

        private void _controller_AudioSpeedChanged()
        {
            var itemList = SpeedList.Items.OfType<ListViewItem>().Select(Item => Item.Content.ToString()).ToList();
            // Reverse of the speed-list parsing: a speed of 0.75 is looked up as "0.75x" and 1.0
            // as "Normal". A speed with no matching label gives IndexOf -1, which clears the
            // selection.
            if (_controller.AudioSpeed != 1.0)
                this.SpeedList.SelectedIndex = itemList.IndexOf(_controller.AudioSpeed.ToString(CultureInfo.InvariantCulture) + "x");
            else
                this.SpeedList.SelectedIndex = itemList.IndexOf("Normal");
        }

        private void _controller_AudioStepTime(int stepTime)
        {
            this.RepeatButtonText.Text = stepTime.ToString();
            this.SkipButtonText.Text = stepTime.ToString();
        }

        /// <summary>
        /// Loads the expression ressource dictionary with styles
        /// </summary>
        private void LoadExpression()
        {
            // Clearing first keeps the dictionaries from stacking up if this runs again.
            this.Resources.MergedDictionaries.Clear();

            ResourceDictionary resdict = Application.LoadComponent(
                new Uri(@"Expression.xaml", UriKind.Relative)) as ResourceDictionary;

            this.Resources.MergedDictionaries.Add(resdict);
        }

        /// <summary>
        /// Window is loaded 
        /// </summary>
        /// <param name="sender">The sender</param>
        /// <param name="e">Event arguments</param>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // GetWindow needs the control to be in a window's visual tree, which is only true from
            // Loaded on.
            var window = Window.GetWindow(this);
            window.Activated += this.MainWindow_Activated;
            window.Deactivated += this.MainWindow_Deactivated;
            InitializeGDPrinterInterface();
        }

        private void InitializeGDPrinterInterface()
        {
            if (!_GDPrinterInterfaceIsInitialized)
            {
                // The flag is set before the attempt, so a failed init is never retried on a later
                // Loaded event. In that case _printerList stays null and export goes straight to
                // the default route.
                _GDPrinterInterfaceIsInitialized = true;

                // try to initialize GDPrinter related stuff
                try
                {
                    _GDPrinterInterface = GDPrinterInterface.Instance;

                    if (_GDPrinterInterface != null)
                    {
                        _GDPrinterInterface.Init();
                        _printerList = ReArrangePrinterList(_GDPrinterInterface.GetPrinterList());

                        Popup_List.DataContext = _printerList;
                        // Popup_List binds ItemsSource to its DataContext, which is the rearranged
                        // printer list. The control's own DataContext is set only when init
                        // succeeds.
                        this.DataContext = this;
                    }
                }
                catch (Exception ex)
                {
                    Logger.Instance.AddToLog(ex.Message);
                }
            }
        }

        /// <summary>
        /// Position update event
        /// </summary>
        /// <param name="e">Event arguments</param>
        private void AudioController_PositionUpdate(AudioPositionUpdateEventArgs e)
        {
            // The position is given in seconds.
            this.clockDisplay.Time = TimeSpan.FromSeconds(e.Position);
        }

        /// <summary>
        /// Repeat button is clicked
        /// </summary>
        /// <param name="sender">The sender</param>
        /// <param name="e">Event arguments</param>
        private void RepeatButton_Click(object sender, RoutedEventArgs e)
        {
            _controller.Repeat();
            // Repeat and Skip both leave playback running, so the button shows Pause.
            this.ChangeButtonToPause();
        }

        /// <summary>
        /// Play/Pause button is clicked
        /// </summary>
        /// <param name="sender">The sender</param>
        /// <param name="e">Event arguments</param>
        private void PlayButton_Click(object sender, RoutedEventArgs e)
        {
            if (_controller.IsPlaying)
            {
                _controller.Pause();
                this.ChangeButtonToPlay();
            }
            else
            {
                _controller.Play();
                this.ChangeButtonToPause();
            }
        }

        /// <summary>
        /// Updates the button with play graphic
        /// </summary>
        private void ChangeButtonToPlay()
        {
            // Doesn't change if already in that state
            if (this.PlayButton.Content.Equals("Play"))
            {
                return;
            }

            this.PlayButton.Content = "Play";
            // The style keys are looked up in this.Resources, which includes the merged
            // Expression.xaml.
            this.PlayButton.Style = this.Resources["Green_Button_100x60_Style"] as Style;
            ((Image)this.PlayButton.Template.FindName("_iconImage", this.PlayButton)).Source = new BitmapImage(new System.Uri("pack://application:,,,/TeldeVia;component/Icons/play_32x32.png"));
        }

        /// <summary>
        /// Updates the button with pause graphic
        /// </summary>
        private void ChangeButtonToPause()
        {
            // Doesn't change if already in that state
            if (this.PlayButton.Content.Equals("Pause") || this.CallListView.SelectedIndex == -1)
            {
                return;
            }
            this.PlayButton.Content = "Pause";
            this.PlayButton.Style = this.Resources["Red_Button_100x60_Style"] as Style;
            ((Image)this.PlayButton.Template.FindName("_iconImage", this.PlayButton)).Source = new BitmapImage(new System.Uri("pack://application:,,,/TeldeVia;component/Icons/pause_32x32.png"));
        }

        /// <summary>
        /// Update GUI with audio controller and player status
        /// </summary>
        /// <param name="state">Current state</param>
        private void _controller_AudioPlayerStatus(PlaybackState state)
        {
            if (state == PlaybackState.Stopped)
            {
                this.ChangeButtonToPlay();
            }
        }

        /// <summary>
        /// Skip button is clicked
        /// </summary>
        /// <param name="sender">The sender</param>
        /// <param name="e">Event arguments</param>
        private void SkipButton_Click(object sender, RoutedEventArgs e)
        {
            _controller.Skip();
            this.ChangeButtonToPause();
        }

        /// <summary>
        /// Speed button is clicked
        /// </summary>
        /// <param name="sender">The sender</param>
        /// <param name="e">Event arguments</param>
        private void SpeedButton_Click(object sender, RoutedEventArgs e)
        {
            // StaysOpen false lets a click outside close the popup.
            SpeedPopupView.IsOpen = true;
            SpeedPopupView.StaysOpen = false;
        }

        /// <summary>
        /// Mini view button is clicked
        /// </summary>
        /// <param name="sender">The sender</param>
        /// <param name="e">Event arguments</param>
        private void MiniViewButton_Click(object sender, RoutedEventArgs e)
        {
            this.ShowMiniView(true);
        }

        /// <summary>
        /// Export button is clicked
        /// </summary>
        /// <param name="sender">The sender</param>
        /// <param name="e">Event arguments</param>
        private void ExportButton_Click(object sender, RoutedEventArgs e)
        {
            // Call new export destination route if multi export destination is set
            if (_printerList != null)
            {
                Popup_View.IsOpen = true;
                Popup_View.StaysOpen = false;
            }
            else
            {
                ExportWaveToDestination(null);
            }
        }

        /// <summary>
        /// Export a wave file to specified printer and/or fileserver
        /// </summary>
        private void ExportWaveToDestination(List<Printer> destPrinterList)
        {
            // With an empty call list, nothing is exported and no message is shown.
            if (_CallListCollection.Count != 0)
            {
                // Export the selected call, if any
                if (this.CallListView.SelectedIndex >= 0)
                {
                    // The list view index is used as an index into the collection, so the view
                    // must keep the collection's order.
                    CallListItem item = _CallListCollection[this.CallListView.SelectedIndex];
                    if (item != null)
                    {
                        _controller.ExportWaveForm(item.PatchID, destPrinterList);
                    }
                }
                else
                {
                    this.ShowInfoCallWindow(true, "No call selected." +
                        "Select a call to export and try again");
                }
            }
        }

        /// <summary>
        /// Selected call has changed
        /// </summary>
        /// <param name="sender">The sender</param>
        /// <param name="e">Event arguments</param>
        private void CallListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            CallListItem item = (CallListItem)(this.CallListView.SelectedItem);
            if (item != null)
            {
                _controller.SetActivePatch(item.PatchID);
            }
        }

        /// <summary>
        /// Selected printer destination has changed
        /// </summary>
        /// <param name="sender">The sender</param>
        /// <param name="e">Event arguments</param>
        private void Popup_List_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Printer itemSelected = (Printer)(Popup_List.SelectedItem);
            if (itemSelected != null)
            {
                // A linked group expands to the children that ReArrangePrinterList accepted. Any
                // other entry is exported to on its own.
                if (itemSelected.Type == RadioCPPIPPrinterType.DESTINATIONS_LINKED_GROUP)
                {
                    List<Printer> destPrinterList = new List<Printer>();
                    foreach (Printer printer in itemSelected.ListLinkedPrinters)
                    {
                        destPrinterList.Add(printer);
                    }
                    ExportWaveToDestination(destPrinterList);
                }
                else
                {
                    List<Printer> destPrinter = new List<Printer>();
                    destPrinter.Add(itemSelected);
                    ExportWaveToDestination(destPrinter);
                }

            }
            // UnselectAll raises SelectionChanged once more with no selected item, and the null
            // check skips it. Clearing the selection lets the same destination be picked again on
            // the next export.
            Popup_View.IsOpen = false;
            Popup_List.UnselectAll();
        }

        /// <summary>
        /// Event listener for an item removed from the call list
        /// </summary>
        /// <param name="e">Event info</param>
        private void AudioController_RemoveCallListItem(CallListItemEventArgs e)
        {
            // SingleOrDefault throws if two items share a PatchID, so PatchIDs in the collection
            // must be unique.
            CallListItem item = _CallListCollection.SingleOrDefault(sel => sel.PatchID == e.PatchID);
            if (item != null)
            {
                _CallListCollection.Remove(item);
            }

            this.UpdateMiniViewResourceName();
        }

        /// <summary>
        /// Updates the call list item to display correct time and date
        /// </summary>
        /// <param name="e">The change event args</param>
        private void AudioController_UpdateCallListItem(CallListItemEventArgs e)
        {
            CallListItem item = _CallListCollection.SingleOrDefault(sel => sel.PatchID == e.PatchID);
            if (item != null)
            {
                item.ResourceName = e.ResourceName;
                item.CallEndTime = e.CallEndTime;
            }
            else
            {
                // The very first call is selected automatically. Later calls are put at the top,
                // newest first, and the current selection is left alone.
                if (_CallListCollection.Count == 0)
                {
                    _CallListCollection.Add(new CallListItem
                    {
                        PatchID = e.PatchID,
                        ResourceName = e.ResourceName,
                        CallStartTime = e.CallStartTime,
                        CallEndTime = e.CallEndTime
                    });
                    this.CallListView.SelectedIndex = 0;
                }
                else
                {
                    _CallListCollection.Insert(0, new CallListItem
                    {
                        PatchID = e.PatchID,
                        ResourceName = e.ResourceName,
                        CallStartTime = e.CallStartTime,
                        CallEndTime = e.CallEndTime,
                    });
                }
                // started in miniview, select first call in list
                if (this._miniViewWindow != null && !_miniViewWindow._wasMiniViewButtonClicked)
                {
                    if (this.CallListView.Items.Count >= 0)
                    {
                        Logger.Instance.AddToLog("Started in miniview, selecting first call in the list.");
                        // Opened without the mini view button: show the newest call (index 0) in
                        // the mini view and select it.
                        this.UpdateMiniViewTimeLine(0);
                        this.CallListView.SelectedIndex = 0;
                    }
                }
            }

            this.UpdateMiniViewResourceName();
        }

        /// <summary>
        /// Updates the timeline display
        /// </summary>
        /// <param name="e">The change event args</param>
        private void AudioController_UpdateTimeLine(TimeLineEventArgs e)
        {
            this.TimeLineStart.Text = e.StartTime;
            this.TimeLineStop.Text = e.StopTime;
            this.TimeLineSlider.Value = e.SliderPosition;
        }

        /// <summary>
        /// Call export has been initiated or is complete
        /// </summary>
        /// <param name="e">Export event arguments</param>
        private void AudioController_CallExportStatus(CallExportEventArgs e)
        {
            // Export is disabled while an export is running.
            this.ExportButton.IsEnabled = !e.CallIsExporting;
        }

        /// <summary>
        /// Show info message
        /// </summary>
        /// <param name="e">Info message event arguments</param>
        private void AudioController_InfoMessage(InfoMessageEventArgs e)
        {
            this.ShowInfoCallWindow(e.Enable, e.Message);
        }

        /// <summary>
        /// Updates the call list selection, by firs n deselect all and then selecting the call
        /// </summary>
        /// <param name="e">The update event arguments</param>
        private void AudioController_UpdateCallListSelection(UpdateCallListSelectionEventArgs e)
        {
            CallListItem callListItem = _CallListCollection.SingleOrDefault(sel => sel.PatchID == e.PatchID);
            if (callListItem != null)
            {
                // Clearing the selection first makes the next assignment raise SelectionChanged
                // even when the item is already selected. That way SetActivePatch runs again for
                // it.
                this.CallListView.SelectedItem = null;
                this.CallListView.SelectedItem = callListItem;
                this.CallListView.Focus();
            }
        }
        #region InfoWindow

        /// <summary>Display an information text in a separate window
        /// </summary>
        /// <param name="show">True to show window, false to hide it</param>
        /// <param name="infoText">The text to display</param>
        public void ShowInfoCallWindow(bool show, string infoText)
        {
            // Open window
            if (show)
            {
                // Already visible: show the new text and set focus
                if (this._infoWindow != null)
                {
                    this._infoWindow.SetInfoText(infoText);
                    this._infoWindow.Activate();
                }
                else
                {
                    // Not visible, make new window and show it
                    this._infoWindow = InfoWindow.Instance;
                    // Closed clears the field, so the next show fetches the instance again and
                    // attaches its handlers again.
                    this._infoWindow.Closed += this.InfoWindow_Closed;
                    this._infoWindow.Owner = Window.GetWindow(this);
                    this._infoWindow.SetInfoText(infoText);
                    this._infoWindow.Activate();

                    // The shared Instance may already be on screen; calling Show only when it is
                    // hidden.
                    if (!this._infoWindow.IsVisible)
                    {
                        this._infoWindow.Show();
                    }
                }
            }
            else
            {
                // Info window is shown, close it
                if (_infoWindow != null && _infoWindow.IsVisible)
                {
                    this._infoWindow.Close();
                    this._infoWindow = null;
                }
            }
        }

        private void InfoWindow_Closed(object sender, EventArgs e)
        {
            this._infoWindow = null;
        }

        #endregion InfoWindow
        /// <summary>
        /// Opens the miniview
        /// </summary>
        /// <param name="wasMiniViewButtonClicked">If the event was started by the miniview button being clicked</param>
        public void ShowMiniView(bool wasMiniViewButtonClicked)
        {
            Logger.Instance.AddToLog($"Opening miniview: button pressed= {wasMiniViewButtonClicked}");
            // An existing mini view is reused. A new one opens at the position saved when the last
            // one was closing.
            if (this._miniViewWindow != null)
            {
                this._miniViewWindow.ShowWindow(wasMiniViewButtonClicked);
            }
            else
            {
                this._miniViewWindow = new MiniView(wasMiniViewButtonClicked, this._miniViewTop, this._miniViewLeft);
                this._miniViewWindow.Owner = Window.GetWindow(this);
                this._miniViewWindow.PreviousButton.Click += this._miniViewPreviousButton_Click;
                this._miniViewWindow.ForwardButton.Click += this._miniViewForwardButton_Click;
                this._miniViewWindow.FullViewButton.Click += this.FullViewButton_Click;
                this._miniViewWindow.Closed += this._miniView_Closed;
                this._miniViewWindow.Closing += _miniViewWindow_Closing;
                this._miniViewWindow.Activated += this._miniView_Activated;
                this._miniViewWindow.Activate();
                this._miniViewWindow.Show();
            }

            this.UpdateMiniViewResourceName();
            this.UpdateMiniViewTimeLine(this.CallListView.SelectedIndex);
        }

        private void _miniViewWindow_Closing(object sender, CancelEventArgs e)
        {
            // Closing runs before Closed, and Closed nulls the field, so the position has to be
            // saved here.
            this._miniViewTop = this._miniViewWindow?.Top;
            this._miniViewLeft = this._miniViewWindow?.Left;
        }

        private void UpdateMiniViewTimeLine(int position)
        {
            // -1 means no call is selected; the mini view timeline is then left as is.
            if (position >= 0)
            {
                TimeLineEventArgs time = new TimeLineEventArgs()
                {
                    SliderPosition = this.TimeLineSlider.Value,
                    StartTime = this._CallListCollection[position].CallStartTime,
                    StopTime = this._CallListCollection[position].CallEndTime
                };

                // Callers reach this only with a live mini view, after it is created or behind a
                // null check.
                this._miniViewWindow.UpdateTimeLine(time);
            }
        }
        private void FullViewButton_Click(object sender, RoutedEventArgs e)
        {
            Logger.Instance.AddToLog("Opening full size instant recall");
            // Tells listeners that mini mode has ended before the main window is shown.
            this.MiniModeChanged?.Invoke(false);
            App.Current.MainWindow.Show();
        }

        /// <summary>
        /// Updates the resource name in the minimview
        /// </summary>
        private void UpdateMiniViewResourceName()
        {
            if (CallListView.SelectedIndex >= 0)
            {
                this._miniViewWindow?.SetResourceText(this._CallListCollection?[CallListView.SelectedIndex].ResourceName);
                Logger.Instance.AddToLog("Updated mini view resouce name");
            }
            else
            {
                this._miniViewWindow?.SetResourceText("No available call");
                Logger.Instance.AddToLog("Updated mini view resouce name to 'No available call'");
            }
        }

        private void _miniView_Activated(object sender, EventArgs e)
        {
            Logger.Instance.AddToLog("Mini view activated");
            this.MiniModeChanged?.Invoke(true);
            // While the mini view is active, the main window is hidden instead of closed.
            Application.Current.MainWindow.Hide();
        }
        
        private void _miniView_Closed(object sender, EventArgs e)
        {
            Logger.Instance.AddToLog("Mini view closed");
            this.MiniModeChanged?.Invoke(false);
            // Closing the mini view stops playback.
            _controller.Stop();
            this._miniViewWindow = null;
        }

        private void _miniViewForwardButton_Click(object sender, RoutedEventArgs e)
        {
            // Index 0 is the newest call, so Forward moves toward older calls and stops at the
            // last one.
            if (this.CallListView.SelectedIndex < this.CallListView.Items.Count - 1)
            {
                this.CallListView.SelectedIndex = (this.CallListView.SelectedIndex + 1);
                this._miniViewWindow?.SetResourceText(this._CallListCollection?[CallListView.SelectedIndex].ResourceName);
            }
        }

        private void _miniViewPreviousButton_Click(object sender, RoutedEventArgs e)
        {
            // Previous moves toward newer calls and stops at index 0.
            if (this.CallListView.SelectedIndex > 0)
            {
                this.CallListView.SelectedIndex = (this.CallListView.SelectedIndex - 1);
                this._miniViewWindow?.SetResourceText(this._CallListCollection?[CallListView.SelectedIndex].ResourceName);
            }
        }

        /// <summary>
        /// Review Speed Changed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SpeedList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

            // The XAML sets SelectedIndex on SpeedList, so this handler already runs inside
            // InitializeComponent, before _controller is assigned; the early return covers that
            // first call.
            if (_controller == null) return;

            // The label comes from SelectedItem.Content through the binding. "Normal", or no label
            // when the selection is cleared, maps to 1.0; any other label has its trailing "x"
            // removed before parsing, whatever the culture, so "1.25x" becomes 1.25 and "2x" becomes 2.
            if (string.IsNullOrEmpty(this.SpeedTextBlock?.Text) || this.SpeedTextBlock.Text == "Normal")
                _controller.AudioSpeed = 1.0f;
            else
            {
                float newSpeed = float.Parse(this.SpeedTextBlock?.Text.Replace("x", ""), CultureInfo.InvariantCulture);
                _controller.AudioSpeed = newSpeed;

            }
            SpeedPopupView.IsOpen = false;

        }

        private void TimeLineSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // ValueChanged is also raised when AudioController_UpdateTimeLine moves the slider
            // during playback. Only changes made while the user drags are sent back as a new
            // position.
            if (this._timeLineSliderDragging)
            {
                _controller.TimeLineSliderPositionChanged(this.TimeLineSlider.Value);
            }
        }

        private void TimeLineSlider_DragStarted(object sender, DragStartedEventArgs e)
        {
            this._timeLineSliderDragging = true;
            _controller.TimeLineSliderPositionChanged(this.TimeLineSlider.Value);
        }

        private void TimeLineSlider_DragCompleted(object sender, DragCompletedEventArgs e)
        {
            // Send the final position while the dragging flag is still set, then clear the flag
            // and resume playback from there.
            _controller.TimeLineSliderPositionChanged(this.TimeLineSlider.Value);
            this._timeLineSliderDragging = false;
            _controller.Play();
            this.ChangeButtonToPause();
        }
        /// <summary>
        /// Hit when user drag-and-drops on sliders
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TimeLineSlider_MouseEnter(object sender, MouseEventArgs e)
        {
            // The left button is held but nothing has captured the mouse, so the thumb came under
            // a pressed pointer without a drag starting. Treat this as a seek to the thumb's
            // current value and start playing.
            if (e.LeftButton == MouseButtonState.Pressed && e.MouseDevice.Captured == null)
            {
                _controller.TimeLineSliderPositionChanged(this.TimeLineSlider.Value);
                this.ChangeButtonToPause();
                _controller.Play();
            }
        }
        private void AudioControlWindow_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Hiding this control also closes its info window.
            if ((bool)e.NewValue == false && this._infoWindow != null)
            {
                this._infoWindow.Close();
                this._infoWindow = null;
            }
        }

        private void MainWindow_Activated(object sender, EventArgs e)
        {
            _controller.MainWindow_Activated();
        }

        private void MainWindow_Deactivated(object sender, EventArgs e)
        {
            // While the mini view is visible, the controller is not told about deactivation, so
            // audio keeps playing.
            if (this._miniViewWindow != null && _miniViewWindow.IsVisible)
            {
                Logger.Instance.AddToLog("Mini view active keep playing audio");
            }
            else
            {
                _controller.MainWindow_DeActivated();
            }
        }

        /// <summary>
        /// Re-arranges printer list, to get linked group printers with right config in parent
        /// </summary>
        /// <param name="synchedPrinters">List of synchronized printers</param>
        private PrinterCollection ReArrangePrinterList(PrinterCollection synchedPrinters)
        {
            PrinterCollection tempList = new PrinterCollection();

            foreach (Printer printer in synchedPrinters)
            {
                // only add printers that should be visible in the menu
                if (printer.PositionInMenu != -1)
                {
                    // print group configured, get child printers
                    if (printer.Type == RadioCPPIPPrinterType.DESTINATIONS_LINKED_GROUP)
                    {
                        // Example: a group whose ids are 3, 7 and 9, where 3 is a local printer, 7
                        // is another group and 9 does not exist, ends up linked only to 3.
                        foreach (int id in printer.ListPrinterIds)
                        {
                            var group_member = synchedPrinters.FirstOrDefault(x => x.Id == id);

                            if (group_member != null)
                            {
                                // add sub printers if they are of the correct type
                                if (group_member.Type == RadioCPPIPPrinterType.DESTINATIONS_GLOBAL_NETWORK_PRINTER ||
                                    group_member.Type == RadioCPPIPPrinterType.DESTINATIONS_LOCAL_PRINTER)
                                {
                                    // Children are added to the group object's own
                                    // ListLinkedPrinters; this runs only once because of the init
                                    // flag.
                                    printer.ListLinkedPrinters.Add(group_member);
                                }
                            }
                        }

                        // only add group printers with accepted child printers
                        if (printer.ListLinkedPrinters.Count > 0)
                        {
                            tempList.Add(printer);
                        }
                    }
                    else // add all single printers
                    {
                        tempList.Add(printer);
                    }
                }
            }

            return tempList;
        }
    }
}
