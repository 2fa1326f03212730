/*
 * Runs a serial-port configurator for 33 device slots, all kept in the shared static
 * garvetor_information. Window_Loaded fills the port list, creates the slot data, builds one
 * garvetor_configurator per slot index 0..32, starts a 0.2 s dispatcher timer and then starts a
 * background thread. That thread alternates response_process and send_commands_process, while
 * com_data_recieved passes each received byte to com_data_parse. UI handlers write settings,
 * status text and queued commands into garvetor_information, and timer_Tick copies the shared
 * status, command, response and counter values back into the controls. Device arrival or removal
 * messages rebuild the port list.
 */
using System;
using System.ComponentModel;
using System.Deployment.Application;
using System.IO.Ports;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Threading;

namespace GARVETOR
{
    public partial class MainWindow : Window, IComponentConnector
    {
        /// <summary>
        /// WndProc compares msg with WM_DEVICE_CHANGE and then wParam with the two DBT codes; any
        /// other wParam of a device-change message is ignored.
        /// </summary>
        public const int WM_DEVICE_CHANGE = 537;
        public const int DBT_DEVICEARRIVAL = 32768;
        public const int DBT_DEVICE_REMOVE_COMPLETE = 32772;

        /// <summary>
        /// Set only after Open succeeds and cleared by serialPortClose; com_update compares it with
        /// comPort.IsOpen to detect a port that vanished while open.
        /// </summary>
        private bool isComPortOpened;
        /// <summary>
        /// Sorted port numbers that match the com_ports items by index; null before the first
        /// com_update or when no port exists.
        /// </summary>
        private int[] com_port_list;

        /// <summary>
        /// Slot 0 serves com_mode index 0, and slots 1..32 are addressed by id in the other modes.
        /// </summary>
        private garvetor_configurator[] garvetor_configs = new garvetor_configurator[33];
        private DispatcherTimer timer = new DispatcherTimer();
        /// <summary>
        /// Restarted whenever a status is shown; once it times out, timer_Tick clears the status
        /// bar.
        /// </summary>
        private GarvetorTimer statusBarTimer = new GarvetorTimer(5000000L);
        private SolidColorBrush sbar_color_normal = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF000000"));
        private SolidColorBrush sbar_color_success = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF007F00"));
        private SolidColorBrush sbar_color_fault = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF7F0000"));

        /// <summary>
        /// Static and started in Window_Loaded; a Thread can be started only once, so Window_Loaded
        /// may run only once per process.
        /// </summary>
        private static Thread serial_port_thread = new Thread(serial_port_thread_process);

        /// <summary>
        /// Cleared by Window_Closing; the loop exits after finishing its current pass.
        /// </summary>
        private static bool isSerialPortThreadRunning { get; set; }

        public MainWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Each pass handles responses before sending queued commands, then sleeps 1 ms so the loop
        /// does not spin a core.
        /// </summary>
        private static void serial_port_thread_process(object obj)
        {
            while (isSerialPortThreadRunning)
            {
                garvetor_information.response_process();
                garvetor_information.send_commands_process();
                Thread.Sleep(1);
            }
        }

        /// <summary>
        /// Runs on the UI thread, so it can read the shared state and write controls without
        /// marshalling.
        /// </summary>
        private void timer_Tick(object sender, EventArgs e)
        {
            foreach (garvetor_configurator config in garvetor_configs)
            {
                config.update();
            }

            // Only a status that differs from the shown text is applied: statusMode 1 shows it in
            // green, 2 in red, and any other value in black; the restart gives each new message
            // its full display time.
            if (garvetor_information.statusString != null && !garvetor_information.statusString.Equals(status_bar.Text))
            {
                switch (garvetor_information.statusMode)
                {
                    case 1:
                        status_bar.Foreground = sbar_color_success;
                        break;
                    case 2:
                        status_bar.Foreground = sbar_color_fault;
                        break;
                    default:
                        status_bar.Foreground = sbar_color_normal;
                        break;
                }
                status_bar.Text = garvetor_information.statusString;
                statusBarTimer.restart();
            }
            else if (statusBarTimer.isTimeout())
            {
                // Clearing both the bar and statusString keeps them equal, so the first branch
                // does not fire again for an old message.
                statusBarTimer.stop();
                status_bar.Text = "";
                garvetor_information.statusString = "";
            }

            if (garvetor_information.cmdString != null && !cmd_cmd.Text.Equals(garvetor_information.cmdString))
            {
                cmd_cmd.Text = garvetor_information.cmdString;
            }
            if (!cmd_res.Text.Equals(garvetor_information.resString))
            {
                cmd_res.Text = garvetor_information.resString;
            }

            // The counters are stored only as text, so these fields must always hold a parseable
            // number, or ulong.Parse throws inside the tick.
            if (ulong.Parse(status_err_cnt.Text) != garvetor_information.noResCnt)
            {
                status_err_cnt.Text = garvetor_information.noResCnt.ToString("d");
            }
            if (ulong.Parse(status_ok_cnt.Text) != garvetor_information.commandCnt)
            {
                status_ok_cnt.Text = garvetor_information.commandCnt.ToString("d");
            }
        }

        private void Window_Initialized(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Returns zero without setting handled, so every message still reaches default processing.
        /// </summary>
        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (msg == WM_DEVICE_CHANGE)
            {
                switch (wParam.ToInt32())
                {
                    case DBT_DEVICEARRIVAL:
                    case DBT_DEVICE_REMOVE_COMPLETE:
                        com_update();
                        break;
                }
            }
            return IntPtr.Zero;
        }

        /// <summary>
        /// Sets the bar directly without touching statusString, so a later differing statusString
        /// replaces this text on the next tick.
        /// </summary>
        private void showStatusBarText(string status, bool isOk)
        {
            if (isOk)
            {
                status_bar.Foreground = sbar_color_success;
            }
            else
            {
                status_bar.Foreground = sbar_color_fault;
            }
            status_bar.Text = status;
            statusBarTimer.restart();
        }

        /// <summary>
        /// The counters are reset after every open or close attempt, whether it succeeded or
        /// failed.
        /// </summary>
        private void com_open_Click(object sender, RoutedEventArgs e)
        {
            if (!isComPortOpened)
            {
                serialPortOpen();
            }
            else
            {
                serialPortClose();
            }
            garvetor_information.noResCnt = 0;
            garvetor_information.commandCnt = 0;
        }

        private void serialPortOpen()
        {
            string error = null;
            try
            {
                // Parsing and the range check both run before anything touches the port: "9600"
                // passes, "1200" gives the range message, and "abc" gives "wrong baudrate".
                int baudrate = int.Parse(com_baudrate.Text);
                if (baudrate < 2400 || baudrate > 921600)
                {
                    error = "baudrate range is (2400,921600)";
                }
                garvetor_information.baudrate = baudrate;
            }
            catch
            {
                error = "wrong baudrate";
            }
            if (error != null)
            {
                MessageBox.Show(error);
                return;
            }

            // string.Concat turns the selected item, such as "COM3", into the port name; the line
            // is set to 8 data bits, no parity and 1 stop bit.
            garvetor_information.comPort.PortName = string.Concat(com_ports.SelectedValue);
            garvetor_information.comPort.BaudRate = int.Parse(com_baudrate.Text);
            garvetor_information.comPort.Parity = Parity.None;
            garvetor_information.comPort.DataBits = 8;
            garvetor_information.comPort.StopBits = StopBits.One;
            try
            {
                garvetor_information.comPort.Open();
            }
            catch
            {
                // An open failure is reported through the shared status on the next tick, and the
                // selectors stay enabled.
                garvetor_information.statusString = "Failed to open serial port : " + com_ports.SelectedValue + ".";
                garvetor_information.statusMode = 2;
                return;
            }

            com_open.Content = "Close";
            isComPortOpened = true;
            // The selectors stay locked while open, because changing them would no longer match
            // the open port.
            com_ports.IsEnabled = false;
            com_baudrate.IsEnabled = false;
            com_mode.IsEnabled = false;
            // In normal (non-command-line) mode, the devices are queried right after opening.
            if (cmd_mode.IsChecked == false)
            {
                hand_shake();
            }
        }

        /// <summary>
        /// Exceptions from discarding or closing are swallowed; the finally block judges success
        /// only by IsOpen. The UI always returns to the closed state, every slot loses its devInfo
        /// and every configurator is hidden.
        /// </summary>
        private void serialPortClose()
        {
            try
            {
                garvetor_information.comPort.DiscardInBuffer();
                garvetor_information.comPort.DiscardOutBuffer();
                garvetor_information.comPort.Close();
            }
            catch
            {
            }
            finally
            {
                if (!garvetor_information.comPort.IsOpen)
                {
                    garvetor_information.statusString = "Success to close serial port : " + com_ports.SelectedValue + ".";
                    garvetor_information.statusMode = 1;
                }
                else
                {
                    garvetor_information.statusString = "Failed to close serial port : " + com_ports.SelectedValue + ".";
                    garvetor_information.statusMode = 2;
                }
            }

            com_open.Content = "Open";
            isComPortOpened = false;
            com_ports.IsEnabled = true;
            com_baudrate.IsEnabled = true;
            com_mode.IsEnabled = true;
            for (int i = 0; i < 33; i++)
            {
                garvetor_information.get_info(i).devInfo = null;
            }
            foreach (garvetor_configurator config in garvetor_configs)
            {
                config.Visibility = Visibility.Collapsed;
            }
        }

        private void cmd_mode_Checked(object sender, RoutedEventArgs e)
        {
            cmd_box.Visibility = Visibility.Visible;
            garvetor_information.cmdMode = garvetor_information.CMD_MODE_CMDLINE;
        }

        private void cmd_mode_Unchecked(object sender, RoutedEventArgs e)
        {
            cmd_box.Visibility = Visibility.Collapsed;
            garvetor_information.cmdMode = garvetor_information.CMD_MODE_NORMAL;
        }

        /// <summary>
        /// Acts only on Enter with a non-empty line. In addressed modes, "5 dev" sends "dev" to
        /// slot 5, and "0 ..." broadcasts the whole line only when commMode is non-zero. An id
        /// outside 0..32, a non-numeric id, or "5" with no space (Substring then throws) counts as
        /// a wrong command.
        /// </summary>
        private void TextBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return && !cmd_line.Text.Equals(""))
            {
                bool wrongCommand = false;
                if (com_mode.SelectedIndex > 0)
                {
                    string[] parts = cmd_line.Text.Split(' ');
                    try
                    {
                        int id = int.Parse(parts[0]);
                        if (id > 0 && id <= 32)
                        {
                            string command = cmd_line.Text.Substring(parts[0].Length + 1);
                            garvetor_information.get_info(id).sendCommand(command);
                        }
                        else if (id == 0)
                        {
                            if (garvetor_information.commMode == 0)
                            {
                                wrongCommand = true;
                            }
                            else
                            {
                                garvetor_information.sendBroadcast(cmd_line.Text);
                            }
                        }
                        else
                        {
                            wrongCommand = true;
                        }
                    }
                    catch
                    {
                        wrongCommand = true;
                    }
                }
                else
                {
                    // In com_mode index 0, the whole line goes to slot 0 unparsed.
                    garvetor_information.get_info(0).sendCommand(cmd_line.Text);
                }

                if (wrongCommand)
                {
                    garvetor_information.statusString = "wrong command : " + cmd_line.Text;
                    garvetor_information.statusMode = 2;
                }
                // The line is cleared whether or not the command was accepted.
                cmd_line.Text = "";
            }
        }

        private void com_update()
        {
            // Each name is parsed after its first three characters ("COM12" gives 12), and a
            // numeric sort puts COM2 before COM10.
            string[] names = SerialPort.GetPortNames();
            if (names.Length != 0)
            {
                int[] ports = new int[names.Length];
                int selected = 0;
                for (int i = 0; i < names.Length; i++)
                {
                    ports[i] = int.Parse(names[i].Substring(3));
                }
                Array.Sort(ports);

                // Read before Clear, which drops the current selection.
                selected = com_ports.SelectedIndex;
                com_ports.Items.Clear();
                foreach (int port in ports)
                {
                    com_ports.Items.Add("COM" + port);
                }

                if (com_port_list != null)
                {
                    if (selected == -1)
                    {
                        selected = 0;
                    }
                    else
                    {
                        // Keeps the same physical port selected: with an old list of [1,3,5] and
                        // index 2 (COM5), a new list of [3,5] gives index 1; a port that has
                        // vanished falls back to index 0.
                        int previousPort = com_port_list[selected];
                        selected = 0;
                        for (int j = 0; j < ports.Length; j++)
                        {
                            if (ports[j] == previousPort)
                            {
                                selected = j;
                            }
                        }
                    }
                }
                else
                {
                    selected = 0;
                }

                com_port_list = ports;
                com_ports.SelectedIndex = selected;
                // A port that disappeared while open is closed so that the UI and slot data reset.
                if (isComPortOpened && !garvetor_information.comPort.IsOpen)
                {
                    serialPortClose();
                }
            }
            else
            {
                com_ports.Items.Clear();
                // A null list makes the next update start again at index 0.
                com_port_list = null;
            }
        }

        private void com_data_recieved(object sender, SerialDataReceivedEventArgs e)
        {
            try
            {
                // All bytes available now are read in one call and parsed in arrival order; any
                // exception drops that batch silently.
                if (garvetor_information.comPort.BytesToRead > 0)
                {
                    byte[] buffer = new byte[garvetor_information.comPort.BytesToRead];
                    garvetor_information.comPort.Read(buffer, 0, buffer.Length);
                    foreach (byte data in buffer)
                    {
                        garvetor_information.com_data_parse(data);
                    }
                }
            }
            catch
            {
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // CurrentDeployment throws when the app is not a ClickOnce deployment; the
                // exception is caught and the title stays unchanged.
                Title = "Configurator for GARVETOR1X2/1X3 series V" + ApplicationDeployment.CurrentDeployment.CurrentVersion.ToString();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }

            // The timer starts before the configurators exist, but its first Tick cannot run until
            // this handler returns on the UI thread.
            timer.Tick += timer_Tick;
            timer.Interval = TimeSpan.FromSeconds(0.2);
            timer.Start();

            try
            {
                (PresentationSource.FromVisual(this) as HwndSource).AddHook(WndProc);
            }
            catch
            {
            }

            com_update();
            // Must precede the loop below, because get_info returns the slot data it creates.
            garvetor_information.create_infos();

            IAddChild list = motorList;
            for (int i = 0; i < 33; i++)
            {
                garvetor_configs[i] = new garvetor_configurator();
                garvetor_configs[i].info = garvetor_information.get_info(i);
                garvetor_configs[i].info.init_demo();
                garvetor_configs[i].info.resetTimer();
                // The index is stored on both the control and its data, which keeps them paired.
                garvetor_configs[i].CID = i;
                garvetor_configs[i].info._CID = i;
                list.AddChild(garvetor_configs[i]);
            }

            // The flag is set before Start; otherwise the loop would exit at once.
            isSerialPortThreadRunning = true;
            serial_port_thread.Priority = ThreadPriority.Highest;
            serial_port_thread.Start(this);
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Closes the port before stopping the thread loop; the thread ends after its current
            // pass.
            serialPortClose();
            isSerialPortThreadRunning = false;
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            timer.Stop();
        }

        private void com_hs_Click(object sender, RoutedEventArgs e)
        {
            hand_shake();
        }

        /// <summary>
        /// In com_mode index 0, "dev" goes to slot 0 only; otherwise it goes to each of slots
        /// 1..32.
        /// </summary>
        private void hand_shake()
        {
            if (com_mode.SelectedIndex == 0)
            {
                garvetor_information.get_info(0).sendCommand("dev");
                return;
            }
            for (int i = 1; i < 33; i++)
            {
                garvetor_information.get_info(i).sendCommand("dev");
            }
        }

        private void com_mode_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The broadcast check in TextBox_KeyDown reads this copy, while other code reads
            // com_mode directly.
            garvetor_information.commMode = com_mode.SelectedIndex;
        }
    }
}
