/*
 * Lets the user pick a connected Ledetect 96 device. On load or refresh, a background thread polls
 * the serial ports until at least one device is found or the window closes. Its results go back
 * through the Dispatcher to the UI thread, which shows one button per device in a grid and spaces
 * the columns by button count. Pressing a button stores the device's serial number on Ledetect96
 * and raises LedetectConnection with the port name. The _portsAreLoading and _isClosing flags are
 * shared between the UI thread and the scan thread.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO.Ports;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using Capture96Classes;

namespace Capture96
{
    /// <summary>
    /// Interaction logic for ConnectionWindow.xaml
    /// </summary>
    public partial class ConnectionWindow : Window
    {
        /// <summary>
        /// Does the device scan; the scan thread calls it repeatedly.
        /// </summary>
        private Ledetect96 _ledetect96;
        /// <summary>
        /// Set by the Closing handler and read by the scan thread, so that its polling loop stops
        /// once the current scan returns.
        /// </summary>
        private bool _isClosing;
        /// <summary>
        /// Guard that allows only one scan thread at a time; it is reset on the scan thread after
        /// the results are queued for display.
        /// </summary>
        private bool _portsAreLoading;

        public delegate void LedetectConnectionEventHandler(object sender, LedetectConnectionEventArgs e);
        public event LedetectConnectionEventHandler LedetectConnection;

        public ConnectionWindow(Ledetect96 ledetect)
        {
            _isClosing = false;
            _portsAreLoading = false;
            _ledetect96 = ledetect;
            InitializeComponent();
        }

        /// <summary>
        /// Copies the event to a local so the null check and the invoke use the same delegate.
        /// BeginInvoke queues the handlers on the UI thread, so they run after the mouse handler
        /// has returned.
        /// </summary>
        private void OnLedetectConnection(object sender, LedetectConnectionEventArgs e)
        {
            LedetectConnectionEventHandler ledetectConnectionEvent = LedetectConnection;
            if (ledetectConnectionEvent != null)
                Dispatcher.BeginInvoke(ledetectConnectionEvent, this, e);
        }

        private void _startScreenWindow_Loaded(object sender, RoutedEventArgs e)
        {
            LoadCOMPortNames();
        }

        private void _button_refresh_Click(object sender, RoutedEventArgs e)
        {
            LoadCOMPortNames();
        }

        public void LoadCOMPortNames()
        {
            // Old buttons are removed even when a scan is already running; that scan's results are
            // still displayed when it finishes.
            _grid_ledetectSelection.Children.Clear();
            if (_portsAreLoading == true)
                // Scan theads already running: don't start another one
                return;

            // set here already, so a second click before the thread runs starts no second scan
            _portsAreLoading = true;
            // start asyncronous getting of COM ports connected to Ledetect 96
            Thread thr = new Thread(() => GetCurrentlyConnectedLedetects());
            thr.Start();  // call the getting method
        }

        // runs on a separate thread: do not directly access UI
        private List<Ledetect96Port> GetCurrentlyConnectedLedetects()
        {
            // Setting the flag again keeps it true when this method is started by something other
            // than LoadCOMPortNames.
            _portsAreLoading = true;
            Dispatcher.BeginInvoke(new Action(() => EnableLoadingInformation()));
            List<Ledetect96Port> ledetectList= new List<Ledetect96Port>();

            //while at least one port is scanned (but at long as the window still is there)
            while (ledetectList.Count <= 0 && _isClosing == false)
            {
                if (SerialPort.GetPortNames().Length <= 0) Thread.Sleep(500);  //if no ports at all, wait a bit
                ledetectList = _ledetect96.GetCurrentlyConnectedLedetect96s();  // scan
            }
            // Both calls are queued on the same dispatcher, so the buttons are added before the
            // loading panel is hidden.
            Dispatcher.BeginInvoke(new Action(() => DisplayLedetects(ledetectList)));
            Dispatcher.BeginInvoke(new Action(() => DisableLoadingInformation()));
            _portsAreLoading = false;
            // The thread lambda in LoadCOMPortNames ignores this return value; results reach the
            // UI only through DisplayLedetects.
            return ledetectList;
        }

        private void EnableLoadingInformation()
        {
            _grid_loadingInformation.Visibility = Visibility.Visible;

            _progressBar_scanning.FlowDirection = FlowDirection.LeftToRight;
            _progressBar_scanning.IsIndeterminate = true;
            // A zero-length animation from 100 to 0 ends at once and holds Value at 0, which
            // overrides any earlier value or animation on the bar.
            Duration duration = new Duration(TimeSpan.FromMilliseconds(0));
            DoubleAnimation doubleanimation = new DoubleAnimation(100.0, 0.0, duration);
            _progressBar_scanning.BeginAnimation(ProgressBar.ValueProperty, doubleanimation);
        }

        private void DisableLoadingInformation()
        {
            _grid_loadingInformation.Visibility = Visibility.Collapsed;
        }

        private void DisplayLedetects(List<Ledetect96Port> ledetectList)
        {
            foreach (var ledetect in ledetectList)
            {
                AddLedetectToSelection(ledetect.PortName, ledetect.SerialNumber);
            }
        }

        /// <summary>
        /// The button shows the serial number and keeps the port name in Tag for the click handler.
        /// Each call then recomputes the column layout for the new child count.
        /// </summary>
        private void AddLedetectToSelection(string portName, string serialNumber)
        {
            Button button = new Button();
            button.Style = FindResource("buttonStyle_transparentButton2") as Style;
            button.FontSize = 16;
            button.Foreground = System.Windows.Media.Brushes.White;
            button.Background = (System.Windows.Media.SolidColorBrush)new System.Windows.Media.BrushConverter().ConvertFrom("#FF282828");
            button.Content = serialNumber;
            button.Tag = portName;
            button.PreviewMouseDown += button_PreviewMouseDown;
            _grid_ledetectSelection.Children.Add(button);
            int i = _grid_ledetectSelection.Children.Count;

            // Only counts of one to five get centred columns. From the sixth button on, the layout
            // set for five stays, and each new button gets a spacer and a column of its own.
            if (i > 5)
            {
                // A spacer plus a content column, so the new button's column is (i - 1) * 2.
                // Example: the sixth button makes 11 columns and goes to column 10.
                _grid_ledetectSelection.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2) });
                _grid_ledetectSelection.ColumnDefinitions.Add(new ColumnDefinition());
                Grid.SetColumn(button, (i - 1) * 2);
                return;
            }

            Button listedButton;

            // Even counts use 7 columns (0 to 6); odd counts use 9 (0 to 8). Buttons sit on even
            // indices, with the 2-pixel spacers between them.
            if (i % 2 == 0)
            {
                AddColumnsToGrid(_grid_ledetectSelection, true);
                for (int j = 0; j < i; j++)
                {
                    listedButton = (Button)_grid_ledetectSelection.Children[j];

                    // With two buttons, j = 0 and 1 go to columns 2 and 4, the middle pair of the
                    // 7.
                    if (i == 2)
                        Grid.SetColumn(listedButton, (j + 1) * 2);
                    else if (i == 4)
                        Grid.SetColumn(listedButton, j * 2);
                    else
                        return;
                }
            }
            else
            {
                AddColumnsToGrid(_grid_ledetectSelection, false);
                for (int j = 0; j < i; j++)
                {
                    listedButton = (Button)_grid_ledetectSelection.Children[j];

                    // One button takes column 4, the centre of 9. Three take 2, 4 and 6. Five fill
                    // 0, 2, 4, 6 and 8.
                    if (i == 1)
                        Grid.SetColumn(listedButton, 4);
                    else if (i == 3)
                        Grid.SetColumn(listedButton, (j + 1) * 2);
                    else if (i == 5)
                        Grid.SetColumn(listedButton, j * 2);
                    else
                        return;
                }
            }
        }

        private void button_PreviewMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            Button button = (Button)sender;
            // the serial number of the device pressed, which the button shows
            Ledetect96.serialNumber = button.Content.ToString();
            OnLedetectConnection(this, new LedetectConnectionEventArgs { PortName = button.Tag.ToString() });
        }

        /// <summary>
        /// Clears all existing columns first, so the earlier button placements are redone by the
        /// caller. isEven gives 4 star columns with 3 spacers; otherwise 5 star columns with 4
        /// spacers.
        /// </summary>
        private void AddColumnsToGrid(Grid grid, bool isEven)
        {
            GridLength gridlength = new GridLength(2);
            grid.ColumnDefinitions.Clear();
            if (isEven == true)
            {
                grid.ColumnDefinitions.Add(new ColumnDefinition());
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = gridlength });
                grid.ColumnDefinitions.Add(new ColumnDefinition());
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = gridlength });
                grid.ColumnDefinitions.Add(new ColumnDefinition());
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = gridlength });
                grid.ColumnDefinitions.Add(new ColumnDefinition());
            }
            else
            {
                grid.ColumnDefinitions.Add(new ColumnDefinition());
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = gridlength });
                grid.ColumnDefinitions.Add(new ColumnDefinition());
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = gridlength });
                grid.ColumnDefinitions.Add(new ColumnDefinition());
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = gridlength });
                grid.ColumnDefinitions.Add(new ColumnDefinition());
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = gridlength });
                grid.ColumnDefinitions.Add(new ColumnDefinition());
            }
        }

        private void _button_exit_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void _startScreenWindow_Closing(object sender, CancelEventArgs e)
        {
            // Only sets the flag; the window still closes, and a scan already in progress finishes
            // before the loop sees it.
            _isClosing = true;
        }
    }
}
