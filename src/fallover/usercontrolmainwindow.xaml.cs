/*
 * Main screen for finding controller devices on a chosen network interface and opening actions on
 * them. The constructor checks the registry for a pcap library, builds a SharpPcapHandler and
 * subscribes to its events, then fills the interface list. A search runs the LLDP and ACP
 * listeners for ten seconds while a timer animates the search button, and StopCycle ends it.
 * Devices reported by the handler become rows in DeviceListViewFromCPU. Settings, FTP and patch
 * actions first await CheckAuth, which queues a password check and waits on waitingForAnswerTCS;
 * Cpu501AnswerReceivedHandler or TimeoutHandler completes that wait. While a settings dialog is
 * open, answers are passed to it, and timeouts or bad answers offer a retry on its uiContext.
 */
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using MK500IODevices;
using StaticNames;
using Microsoft.Win32;
using Form = System.Windows.Forms.Form;

namespace fallover
{
    public partial class UserControlMainWindow : UserControl
    {
        /// <summary>
        /// Null until InitPcapHandler finds a pcap library; all capture, queueing and sending goes
        /// through it, and its events drive the handlers below.
        /// </summary>
        private SharpPcapHandler pcapHandler;
        /// <summary>
        /// All four are DispatcherTimers, so their ticks run on the UI thread; intervals and
        /// handlers are set in InitTimer.
        /// </summary>
        private DispatcherTimer blinkTimer, blinkLengthTimer, scanLengthTimer, findDeviceTimer;
        /// <summary>
        /// Set from the selected row in DeviceList_SelectionChanged and kept when the selection is
        /// cleared; it is the target of blink, auth, settings and patches, and StopCycle reads its
        /// useUdp to choose which listener to restart.
        /// </summary>
        private CPU50x_LLDPDevice selectedCPU;
        public BindingMainWindow BindingUserInterface { get; set; } = new BindingMainWindow();

        /// <summary>
        /// Rows of the device list. ClearDataGrid replaces the instance instead of clearing it, and
        /// several methods index it with DeviceList.SelectedIndex, so its order has to match the
        /// list's rows.
        /// </summary>
        public ObservableCollection<CPU50x_LLDPDevice.ListViewData> DeviceListViewFromCPU { get; set; } = new ObservableCollection<CPU50x_LLDPDevice.ListViewData>();

        /// <summary>
        /// The device most recently reported by NewActiveCPU501DetectedHandler.
        /// </summary>
        private CPU50x_LLDPDevice cpu = null; private ProcessStartInfo processStartInfo;
        private Process process;
        private IpAddressForm ipForm;
        /// <summary>
        /// Non-null only while a settings dialog is open: Settings_Click assigns it and sets it
        /// back to null after ShowDialog returns. The answer, timeout and no-wait handlers use this
        /// null check to decide whether to pass anything on.
        /// </summary>
        private UserControlSettings settings;
        private LogWriter logger = LogWriter.SingletonPoint;
        /// <summary>
        /// Scratch values for the FTP launch, the shell command and the reassembly of partitioned
        /// answers.
        /// </summary>
        private string id_eth0, cmd, outputCMD, selectedDevice, messagePart;
        public bool standalone;
        public Mediator mediator = new Mediator();
        /// <summary>
        /// The answer being processed; for partitioned answers it becomes the joined text once
        /// every part has arrived.
        /// </summary>
        private string message;
        /// <summary>
        /// True when the last answer holding "ok" or "fail" held "ok"; CheckAuth copies it into
        /// selectedCPU.Auth.
        /// </summary>
        public bool result;
        public Form form;
        private delegate void AddDeviceListViewFromCPUCallback(CPU50x_LLDPDevice cpu);

        string[] eth0Addresses;
        /// <summary>
        /// Parse positions and header numbers of a partitioned answer, held in fields between calls
        /// of Cpu501AnswerReceivedHandler.
        /// </summary>
        int firstSeparator, secondSeparator, partCmd, sizeCmd;
        /// <summary>
        /// Whether one of the settings update methods consumed the last answer.
        /// </summary>
        bool packetAccepted;

        /// <summary>
        /// A new instance is created for each password check in CheckAuth. An arriving answer
        /// completes it with true, and a timeout completes it with false.
        /// </summary>
        private TaskCompletionSource<bool> waitingForAnswerTCS;
        /// <summary>
        /// True during CheckAuth's password exchange; while it is set, WrongAnswerReceived shows no
        /// dialog.
        /// </summary>
        bool isCheckingAuth;

        public UserControlMainWindow(bool standalone)
        {
            this.standalone = standalone;
            // DataContext is assigned before InitializeComponent, so the XAML bindings find
            // BindingUserInterface from the start.
            DataContext = BindingUserInterface;
            InitializeComponent();
            logger.LogWrite(LogWriter.logLevel.None, "v" + ApplicationInfo.APP_VERSION);
            logger.LogWrite(LogWriter.logLevel.Debug, "Components initialized.");
            // InitPcapHandler must come before InitBindingUI, which reads
            // pcapHandler.allDevicesIpAddresses. When no library is found the process exits inside
            // InitPcapHandler, so the later steps never run with a null handler.
            InitPcapHandler();
            logger.LogWrite(LogWriter.logLevel.Debug, "Pcap handler initialized.");
            InitBindingUI();
            logger.LogWrite(LogWriter.logLevel.Debug, "UI bindings initialized.");
            InitTimer();
            logger.LogWrite(LogWriter.logLevel.Debug, "Timers initialized.");
            // Selects the last interface in the list; an empty list gives -1, which
            // Interfaces_cmbx_SelectionChanged treats as no selection.
            BindingUserInterface.SelectedIndexInterfaces = BindingUserInterface.ListInterfaces.Count - 1;
        }

        private void InitTimer()
        {
            // Every 400 ms it adds a dot to the blink button label.
            blinkTimer = new DispatcherTimer() { Interval = new TimeSpan(0, 0, 0, 0, 400) };
            blinkTimer.Tick += BlinkTimer_Tick;

            // After 5 s its tick runs ScanLengthTimer_Tick, and so StopCycle, which ends the blink
            // animation and resets the label.
            blinkLengthTimer = new DispatcherTimer() { Interval = new TimeSpan(0, 0, 0, 0, 5000) };
            blinkLengthTimer.Tick += ScanLengthTimer_Tick;

            // Every 200 ms it adds a dot to the search button label while a scan runs.
            findDeviceTimer = new DispatcherTimer() { Interval = new TimeSpan(0, 0, 0, 0, 200) };
            findDeviceTimer.Tick += FindDeviceTimer_Tick;

            // Limits a device scan to 10 s; its tick calls StopCycle.
            scanLengthTimer = new DispatcherTimer() { Interval = new TimeSpan(0, 0, 0, 0, 10000) };
            scanLengthTimer.Tick += ScanLengthTimer_Tick;
        }

        private void InitPcapHandler()
        {
            pcapHandler = null;
            logger.LogWrite(LogWriter.logLevel.Debug, "Checking if WinPcap/NPcap is installed.");
            bool pcapIsInstalled = false;

            // Npcap is looked for first and WinPcap second, both under the 32-bit uninstall
            // registry view. A key counts only when it has a DisplayName value, and its name and
            // version are then logged.
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Wow6432Node\Microsoft\Windows\CurrentVersion\Uninstall\NpcapInst\"))
            {
                if (key != null && key.GetValue("DisplayName") != null)
                {
                    pcapIsInstalled = true;
                    logger.LogWrite(LogWriter.logLevel.Testing, string.Format("{0} {1} found.", key.GetValue("DisplayName"), key.GetValue("DisplayVersion")));
                }
                else
                {
                    using (RegistryKey keyw = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Wow6432Node\Microsoft\Windows\CurrentVersion\Uninstall\WinPcapInst\"))
                    {
                        if (keyw != null && keyw.GetValue("DisplayName") != null)
                        {
                            pcapIsInstalled = true;
                            logger.LogWrite(LogWriter.logLevel.Testing, string.Format("{0} {1} found.", keyw.GetValue("DisplayName"), keyw.GetValue("DisplayVersion")));
                        }
                        else
                        {
                            pcapIsInstalled = false;
                        }

                    }
                }
            }
            if (pcapIsInstalled)
            {
                // The five event subscriptions connect the handler's receive, timeout and no-wait
                // signals to this control.
                pcapHandler = new SharpPcapHandler();
                logger.LogWrite(LogWriter.logLevel.None, "Using SP.");
                pcapHandler.onNewActiveCPU501Detected += NewActiveCPU501DetectedHandler;
                pcapHandler.onCPU501AnswerReceived += Cpu501AnswerReceivedHandler;
                pcapHandler.onWrongAnswerReceived += WrongAnswerReceived;
                pcapHandler.TimeIsUp += TimeoutHandler;
                pcapHandler.sendingNoWaitComand += NoNeedToWaitForAnswer;
            }
            else
            {
                // Without a library every action is disabled, a message is shown and the process
                // exits with code 0.
                BindingUserInterface.EnableSearchDevice = false;
                BindingUserInterface.EnableSearchIP = false;
                BindingUserInterface.EnableInterfaces = false;
                BindingUserInterface.EnableBlink = false;
                BindingUserInterface.EnableSettings = false;
                BindingUserInterface.EnableFolderFTP = false;
                BindingUserInterface.EnableUpdateFTP = false;
                BindingUserInterface.EnableDiagnostic = false;
                MessageBox.Show("Для работы необходимо установить библиотеку NPcap версии 1.6.0, либо WinPcap версии 4.1.3 или старше", "Отсутствует библиотека Pcap");
                logger.LogWrite(LogWriter.logLevel.None, "Pcap library not found.");
                Environment.Exit(0);
            }
        }

        private void InitBindingUI()
        {
            // The index chosen in this list is passed to DefineDeviceId, so the list keeps the
            // order of allDevicesIpAddresses.
            BindingUserInterface.ListInterfaces = pcapHandler.allDevicesIpAddresses.Select(x => x.Text).ToList();
            BindingUserInterface.EnableInterfaces = true;
            BindingUserInterface.ContentSearchButton = "Поиск устройств ";
            BindingUserInterface.ContentBlinkButton = "Подсветить ";
        }
        private void NewActiveCPU501DetectedHandler(object sender, string key)
        {
            // Looks the device up by the key the handler raised; a key the handler does not know
            // gives null and the event is ignored.
            cpu = pcapHandler.getCPU(key);
            if (cpu != null)
            {
                AddDeviceListViewFromCPU(cpu);
            }
        }

        private void ClearDataGrid()
        {
            // Runs on the list's dispatcher. A new collection is assigned and bound again, so the
            // old rows are dropped.
            DeviceList.Dispatcher.Invoke(new Action(() =>
            {
                DeviceListViewFromCPU = new ObservableCollection<CPU50x_LLDPDevice.ListViewData>();
                DeviceList.ItemsSource = DeviceListViewFromCPU;
            }));
        }
        private void SearchDevice_Click(object sender, RoutedEventArgs e)
        {
            SearchDevice();
        }
        /// <summary>
        /// Works as a toggle: if the 10-second scan timer is running, StopCycle ends the scan;
        /// otherwise a new scan starts. The list is cleared and the device buttons disabled on both
        /// paths, so a click that stops a scan also empties the list.
        /// </summary>
        private void SearchDevice()
        {
            ClearDataGrid();
            BindingUserInterface.EnableBlink = false;
            BindingUserInterface.EnableSettings = false;
            BindingUserInterface.EnableFolderFTP = false;
            BindingUserInterface.EnableUpdateFTP = false;
            BindingUserInterface.EnableDiagnostic = false;
            if (!scanLengthTimer.IsEnabled)
            {
                BindingUserInterface.EnableSearchDevice = false;
                BindingUserInterface.EnableSearchIP = false;
                BindingUserInterface.EnableFolderFTP = false;
                BindingUserInterface.EnableInterfaces = false;
                // The timers start before the listeners, so when starting a listener throws,
                // StopCycle in the catch stops them again and re-enables the controls.
                scanLengthTimer.Start();
                findDeviceTimer.Start();
                try
                {
                    pcapHandler.startLLDPListener();
                    pcapHandler.startACPListener();
                    logger.LogWrite(LogWriter.logLevel.Debug, "****Start searching****");
                }
                catch (Exception ex)
                {
                    logger.LogWrite(LogWriter.logLevel.None, "Search device exception.");
                    logger.LogWrite(LogWriter.logLevel.Testing, ex.ToString());
                    StopCycle();
                }
            }
            else
            {
                StopCycle();
            }
        }
        private void Interfaces_cmbx_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (BindingUserInterface.SelectedIndexInterfaces >= 0)
                {
                    int interface_selected_index = BindingUserInterface.SelectedIndexInterfaces;
                    // The handler selects the capture device by this index, and the three
                    // listeners are then reloaded for it.
                    pcapHandler.DefineDeviceId(interface_selected_index);
                    // Because of short-circuit evaluation, a false from the LLDP reload skips the
                    // ACP and UDP reloads, and a false from ACP skips UDP. In either case the
                    // result is only logged and the search buttons are still enabled.
                    if (!pcapHandler.ReloadLldpDevice() || !pcapHandler.ReloadAcpDevice() || !pcapHandler.ReloadUdpDevice())
                    {
                        logger.LogWrite(LogWriter.logLevel.Testing, "Reload device returns false!");
                    }
                    BindingUserInterface.EnableSearchDevice = true;
                    BindingUserInterface.EnableSearchIP = true;
                }
                else
                {
                    logger.LogWrite(LogWriter.logLevel.Testing, "interface_select_combo.SelectedIndex < 0");
                }
            }
            catch (Exception ex)
            {
                logger.LogWrite(LogWriter.logLevel.None, "Interfaces selection changed with exception.");
                logger.LogWrite(LogWriter.logLevel.Testing, ex.ToString());
            }
        }
        private void TimeoutHandler(object sender, EventArgs e)
        {
            // Ends every pending wait with false, so a waiting CheckAuth returns false and the
            // settings dialog's waits stop as well.
            waitingForAnswerTCS?.TrySetResult(false);
            settings?.waitingForAnswerTCS?.TrySetResult(false);
            settings?.waitingForAllowedIpCountTCS?.TrySetResult(false);

            // The last request, with ';' trimmed from both ends, is looked up in
            // CMDS_SET_PROLONGED; a timeout on one of those commands ends the waits but shows no
            // prompt.
            if (!GlobalCommands.CMDS_SET_PROLONGED.Contains(selectedCPU.lastRequest.Trim(';')))
            {
                // The prompt appears only while a settings dialog is open. Send runs it
                // synchronously on that dialog's context, so the handler returns after the user
                // has answered.
                settings?.uiContext.Send(x =>
                {
                    logger.LogWrite(LogWriter.logLevel.Testing, "no answer for: " + selectedCPU.lastRequest + "; from: " + selectedCPU.ProductCode + ", sw ver: " + DeviceListViewFromCPU[DeviceList.SelectedIndex].SwVersion);
                    MessageBoxResult dr = MessageBox.Show("Модуль не отвечает. Повторить попытку чтения данных?", "Ошибка!", MessageBoxButton.YesNo, MessageBoxImage.Warning);


                    if (settings != null)
                    {
                        // Yes disables the main window group and re-reads all data through the
                        // dialog; No closes the wait form and the dialog and re-enables the main
                        // window.
                        if (dr == MessageBoxResult.Yes)
                        {
                            BindingUserInterface.MainWindowGroupEnabled(false);
                            settings.UpdateAllData();
                        }
                        else
                        {
                            try
                            {
                                settings.waitForm?.Close();
                                settings.Close();
                                BindingUserInterface.MainWindowGroupEnabled(true);
                                Cursor = Cursors.Arrow;
                            }
                            catch (NullReferenceException ex)
                            {
                                logger.LogWrite(LogWriter.logLevel.None, "Timeout.");
                                logger.LogWrite(LogWriter.logLevel.Testing, ex.ToString());
                            }
                        }
                    }
                }, null);
            }
        }

        private void WrongAnswerReceived(object sender, EventArgs e)
        {
            // Nothing is shown during CheckAuth's password exchange. Otherwise the user gets the
            // same Yes/No choice as on a timeout, but Yes here re-reads the data without disabling
            // the main window group.
            if (!isCheckingAuth)
            {
                settings?.uiContext.Send(x =>
                {
                    logger.LogWrite(LogWriter.logLevel.Testing, "request: " + selectedCPU.lastRequest + "; wrong answer: " + selectedCPU.lastResponseFull + "; from: " + selectedCPU.ProductCode);
                    MessageBoxResult result = MessageBox.Show("Модуль отвечает некорректно. Повторить попытку чтения данных?", "Ошибка!", MessageBoxButton.YesNo, MessageBoxImage.Warning);
                    if (result == MessageBoxResult.Yes)
                    {
                        settings.UpdateAllData();
                    }
                    else
                    {
                        try
                        {
                            settings.waitForm?.Close();
                            settings.Close();
                            BindingUserInterface.MainWindowGroupEnabled(true);
                            Cursor = Cursors.Arrow;
                        }
                        catch (NullReferenceException ex)
                        {
                            logger.LogWrite(LogWriter.logLevel.None, "Wrong answer occured with exception.");
                            logger.LogWrite(LogWriter.logLevel.Testing, ex.ToString());
                        }
                    }
                }, null);
            }
        }

        /// <summary>
        /// Handles each answer the handler reports for a device. Partitioned answers are joined
        /// first, an "ok"/"fail" answer completes the pending waits, and the text is then offered
        /// to the open settings dialog.
        /// </summary>
        private void Cpu501AnswerReceivedHandler(object sender, string key)
        {
            // message — это ответ, полученный на последний отправленный реквест
            CPU50x_LLDPDevice cpu = pcapHandler.getCPU(key);

            if (cpu != null)
            {
                message = cpu.lastResponseFull;
                // Partitioned answers have the form part:total:payload, where total is the full
                // payload length. For example, with parts 1:10:hello and 2:10:world, the first
                // sets MessageSize 10, appends hello (ArrivedSize 5, IterPart 2) and returns. The
                // second matches IterPart 2 and size 10 and appends world; ArrivedSize reaches 10,
                // so message becomes helloworld.
                if (cpu.PartitionSupport)
                {
                    firstSeparator = message.IndexOf(':');
                    // Only the first two colons are used as separators, so the payload itself may
                    // contain colons.
                    secondSeparator = message.IndexOf(':', firstSeparator + 1);

                    partCmd = Convert.ToInt32(message.Substring(0, firstSeparator));
                    sizeCmd = Convert.ToInt32(message.Substring(firstSeparator + 1, secondSeparator - firstSeparator - 1));

                    // Part 1 always starts a new message and drops any half-joined one.
                    if (partCmd == 1)
                    {
                        cpu.IterPart = 1;
                        cpu.MessageSize = sizeCmd;
                        cpu.ArrivedSize = 0;
                        cpu.Message = "";
                    }

                    // A part out of sequence, or a header whose total differs from the one already
                    // stored, resets the state and drops this part, so the message can only
                    // restart with a new part 1.
                    if (partCmd != cpu.IterPart || cpu.MessageSize != sizeCmd)
                    {
                        cpu.IterPart = 1;
                        cpu.MessageSize = 0;
                        cpu.ArrivedSize = 0;
                        cpu.Message = "";
                        return;
                    }

                    messagePart = message.Substring(secondSeparator + 1, message.Length - secondSeparator - 1);

                    cpu.Message += messagePart;
                    cpu.ArrivedSize += messagePart.Length;
                    cpu.IterPart++;

                    // Until the arrived length equals the announced total, the handler returns and
                    // waits for the next part.
                    if (cpu.ArrivedSize == cpu.MessageSize)
                    {
                        message = cpu.Message;
                    }
                    else
                    {
                        return;
                    }
                }

                // result is true whenever "ok" occurs anywhere in the text.
                if (message.Contains("ok") || message.Contains("fail"))
                {
                    result = message.Contains("ok");
                    // True here only means an answer arrived; CheckAuth reads the pass or fail
                    // outcome from result.
                    waitingForAnswerTCS?.TrySetResult(true);

                    if (settings != null)
                        if (settings.waitFormIsRunning)
                            settings.uiContext.Send(x => { settings.waitForm.IncreaseProgressBar(); }, null);

                    // After a successful "set password X" request, the text after that prefix
                    // becomes cpu.Prefix. For example, the request "set password abc" gives the
                    // Prefix "abc".
                    if (result && cpu.lastRequest.Contains("set password "))
                    {
                        cpu.Prefix = cpu.lastRequest.Replace("set password ", "");
                    }

                    if (settings != null)
                    {
                        settings.taskResult = message.Contains("ok");
                        settings.waitingForAnswerTCS?.TrySetResult(true);
                    }
                }

                // The text is offered to the dialog's update methods in a fixed order, and the
                // first one that returns true consumes it. Text none of them takes is logged,
                // except a bare "ok" or "fail".
                if (settings != null)
                    if (settings.readyToAcceptMessages)
                    {
                        packetAccepted = settings.UpdateForm(message);
                        if (!packetAccepted)
                            packetAccepted = settings.UpdateEthForm(message);
                        if (!packetAccepted)
                            packetAccepted = settings.UpdateRouteList(message);
                        if (!packetAccepted)
                            packetAccepted = settings.ReceiveEncryptSettings(message);
                        if (!packetAccepted)
                        {
                            if (message != "ok" && message != "fail")
                                logger.LogWrite(LogWriter.logLevel.Testing, $"Unrecognized message from {cpu.MAC}: {message}");
                        }
                    }
            }
        }

        private void NoNeedToWaitForAnswer(object sender, EventArgs e)
        {
            // Raised when the handler sends a command that expects no answer; the wait form is
            // started on the dialog's context, and only while a dialog is open.
            settings?.uiContext.Send(x => { settings.waitForm.Start(); }, null);
        }

        private void BlinkTimer_Tick(object sender, EventArgs e)
        {
            // The label grows by one dot per tick up to three dots and then resets. At 400 ms a
            // tick, this gives four states and a cycle of 1.6 s.
            BindingUserInterface.ContentBlinkButton = BindingUserInterface.ContentBlinkButton.Length < "Подсветить ".Length + 3 ? BindingUserInterface.ContentBlinkButton + "." : "Подсветить ";
            blinkTimer.Start();
        }

        private void FindDeviceTimer_Tick(object sender, EventArgs e)
        {
            // The same dot animation as the blink label; at 200 ms a tick the cycle takes 0.8 s.
            BindingUserInterface.ContentSearchButton = BindingUserInterface.ContentSearchButton.Length < ("Поиск устройств ".Length + 3) ? BindingUserInterface.ContentSearchButton + "." : "Поиск устройств ";
        }

        /// <summary>
        /// Shared by scanLengthTimer and blinkLengthTimer, so the end of a scan and the end of a
        /// blink both go through StopCycle.
        /// </summary>
        private void ScanLengthTimer_Tick(object sender, EventArgs e)
        {
            StopCycle();
        }

        /// <summary>
        /// Used by the scan toggle, by both length timers and by every device action before it
        /// starts. It stops all timers and the handler's queue, restores both labels and stops all
        /// three listeners.
        /// </summary>
        private void StopCycle()
        {
            findDeviceTimer.Stop();
            scanLengthTimer.Stop();
            blinkTimer.Stop();
            blinkLengthTimer.Stop();
            pcapHandler.ClearQueue();
            BindingUserInterface.ContentBlinkButton = "Подсветить ";
            BindingUserInterface.ContentSearchButton = "Поиск устройств ";
            pcapHandler.stopLLDPListener();
            pcapHandler.stopACPListener();
            pcapHandler.stopUDPListener();
            // After the full stop, one listener matching the selected device's transport is
            // started again, UDP or ACP, so answers from that device still arrive; with no
            // selection none is restarted.
            if (selectedCPU != null)
            {
                if (selectedCPU.useUdp)
                {
                    pcapHandler.startUDPListener();
                }
                else
                {
                    pcapHandler.startACPListener();
                }
            }
            BindingUserInterface.EnableInterfaces = true;
            BindingUserInterface.EnableSearchDevice = true;
            BindingUserInterface.EnableSearchIP = true;
        }

        private void AddDeviceListViewFromCPU(CPU50x_LLDPDevice cpu)
        {
            // The check is run again inside the dispatcher call by row Key, so a device reported
            // several times still yields one row.
            if (!DeviceList.Items.Contains(cpu.tableKey))
            {
                // Dispatcher.Invoke runs the update on the list's thread and blocks the caller
                // until it has finished.
                DeviceList.Dispatcher.Invoke(new Action(() =>
                {
                    if (!DeviceListViewFromCPU.Any(a => a.Key == cpu.createTableItem().Key))
                        DeviceListViewFromCPU.Add(cpu.createTableItem());
                    // The list is bound again to a distinct view of the collection each time a
                    // device is added.
                    DeviceList.ItemsSource = DeviceListViewFromCPU.Distinct();
                }));
            }
        }
        private void Search_by_ip_button_Click(object sender, RoutedEventArgs e)
        {
            // Answers to an IP search come over UDP, so that listener is started when it is not
            // already running.
            if (!pcapHandler.udpCommunicatorStarts)
            {
                pcapHandler.startUDPListener();
            }

            try
            {
                ipForm = new IpAddressForm();
                try
                {
                    // When the control is hosted in a Windows Forms form, that form owns the
                    // dialog; otherwise, or if the lookup throws a NullReferenceException, the WPF
                    // window containing this control does.
                    if (Form.ActiveForm != null)
                    {
                        ipForm.SetOwner(Form.ActiveForm);
                    }
                    else
                    {
                        ipForm.Owner = Window.GetWindow(this);
                    }
                }
                catch (NullReferenceException)
                {
                    ipForm.Owner = Window.GetWindow(this);
                }
                ipForm.ShowDialog();
                if (ipForm.IP != null)
                {
                    if (ipForm.ValidateIPv4(ipForm.IpAddressText.IpAddress))
                    {
                        // A single ping with a 300 ms timeout is run, and the call blocks until
                        // the shell exits. The output is not used, and the broadcast to the
                        // entered address follows.
                        Exec_cmd_and_return_stdout("ping -n 1 -w 300 " + ipForm.IP.ToString());
                        pcapHandler.sendBroadcastMessage(ipForm.IP.ToString());
                    }
                }
            }
            catch (Exception ex)
            {
                logger.LogWrite(LogWriter.logLevel.None, "Search by ip finished with exception.");
                logger.LogWrite(LogWriter.logLevel.Testing, ex.ToString());
            }
        }

        private void DeviceList_GotFocus(object sender, RoutedEventArgs e)
        {
            // Resets the handler's flag that records an attempt to reload its pcap devices.
            pcapHandler.triedToReloadPcapDevices = false;
        }
        private string Exec_cmd_and_return_stdout(string cmd)
        {
            outputCMD = string.Empty;
            // cmd /c runs the command in a hidden process with no window; UseShellExecute must be
            // false for stream redirection.
            processStartInfo = new ProcessStartInfo("cmd", "/c " + cmd)
            {
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                WindowStyle = ProcessWindowStyle.Hidden,
                UseShellExecute = false,
                CreateNoWindow = true
            };
            process = Process.Start(processStartInfo);
            using (StreamReader streamReader = process.StandardOutput)
            {
                // Stdout is read to its end before WaitForExit, so a child that writes a lot
                // cannot block on a full pipe while this method waits on it.
                outputCMD = streamReader.ReadToEnd();
            }
            process.WaitForExit();
            process.Dispose();
            return outputCMD;
        }

        private void DevicesListView_DoubleClicked(object sender, MouseButtonEventArgs e)
        {
            // Like the settings button, a double click opens the settings of a selected row only.
            if (DeviceList.SelectedIndex >= 0)
            {
                Settings_Click(sender, e);
            }
        }

        private async void Settings_Click(object sender, RoutedEventArgs e)
        {
            // StopCycle runs on the thread pool and is awaited before the auth check starts.
            await Task.Run(() =>
            {
                StopCycle();
            });

            if (await CheckAuth())
            {
                // Auth can still be false after a successful check, for example when the password
                // window is closed without success; that path only logs.
                if (selectedCPU.Auth == true)
                {
                    try
                    {
                        Cursor = Cursors.Wait;
                        if (selectedCPU == null)
                        {
                            return;
                        }

                        if (selectedCPU.useUdp)
                        {
                            // ETH0 holds addresses separated by '|', and only the first is used;
                            // for an ETH0 of the form A|B, the message goes to A. Non-UDP devices
                            // are also addressed by MAC.
                            pcapHandler.sendBroadcastMessage(DeviceListViewFromCPU.First(x => x.Key == selectedCPU.tableKey).ETH0.Split('|')[0]);
                        }
                        else
                        {
                            pcapHandler.sendBroadcastMessage(selectedCPU.MAC, DeviceListViewFromCPU.First(x => x.Key == selectedCPU.tableKey).ETH0.Split('|')[0]);
                        }

                        // The dialog gets the handler, this control and the selected row's data.
                        // Setting readyToAcceptMessages lets Cpu501AnswerReceivedHandler pass
                        // answers to it from the start.
                        settings = new UserControlSettings(pcapHandler, this, DeviceListViewFromCPU[DeviceList.SelectedIndex])
                        {
                            readyToAcceptMessages = true
                        };
                        settings.GetAllDataAndUpdateUi(selectedCPU);
                        Cursor = Cursors.Arrow;
                        try
                        {
                            if (Form.ActiveForm != null)
                            {
                                settings.SetOwner(Form.ActiveForm);
                            }
                            else
                            {
                                settings.Owner = Window.GetWindow(this);
                            }
                        }
                        catch (NullReferenceException)
                        {
                            settings.Owner = Window.GetWindow(this);
                        }
                        // ShowDialog blocks until the dialog closes. The field is then set to null
                        // so the handlers stop passing answers to it, and the handler's queue
                        // timers are stopped.
                        bool? result = settings.ShowDialog();
                        settings = null;
                        pcapHandler.StopQueueTimers();
                        DeviceList.Focus();

                        // Closing the dialog with OK starts a new device search.
                        if (result == true)
                        { //если нажали OK
                            SearchDevice();
                        }
                    }
                    catch (Exception ex)
                    {
                        logger.LogWrite(LogWriter.logLevel.None, "Exception in Settings.");
                        logger.LogWrite(LogWriter.logLevel.Testing, ex.ToString());
                    }
                }
                else
                {
                    logger.LogWrite(LogWriter.logLevel.Debug, "Auth step passed.");
                }
            }
        }

        /// <summary>
        /// Public so the host can stop all three listeners when it closes.
        /// </summary>
        public void Close_Click(object sender, RoutedEventArgs e)
        {
            pcapHandler.stopLLDPListener();
            pcapHandler.stopACPListener();
            pcapHandler.stopUDPListener();
        }

        /// <summary>
        /// Sends an encrypted "blink" command to the selected device and starts the dot animation;
        /// five seconds later blinkLengthTimer's tick runs StopCycle, which ends the animation.
        /// </summary>
        private void Flash_button_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (selectedCPU == null)
                {
                    return;
                }
                StopCycle();

                blinkLengthTimer.Start();

                if (blinkTimer.IsEnabled)
                {
                    blinkTimer.Stop();
                }
                else
                {
                    blinkTimer.Start();
                    pcapHandler.sendEncryptedMessage(selectedCPU, "blink", "");
                    logger.LogWrite(LogWriter.logLevel.Testing, "****Blink.****");
                }
            }
            catch (Exception ex)
            {
                logger.LogWrite(LogWriter.logLevel.None, "Flash exception occured.");
                logger.LogWrite(LogWriter.logLevel.Testing, ex.ToString());
            }
        }

        public CPU50x_LLDPDevice GetSelectedCPU()
        {
            if (DeviceList.SelectedItems.Count > 0)
            {
                // The Key property of the first selected row is read by reflection, and the device
                // is looked up by it in the handler; with no selection the method returns null.
                selectedDevice = DeviceList.SelectedItems[0].GetType().GetProperty("Key").GetValue(DeviceList.SelectedItem, null).ToString();
                return pcapHandler.getCPU(selectedDevice);
            }
            else
                return null;
        }

        private void DeviceList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The five device action buttons are enabled only while a row is selected.
            if (DeviceList.SelectedItems.Count > 0)
            {
                selectedCPU = GetSelectedCPU();
                BindingUserInterface.EnableFolderFTP = true;
                BindingUserInterface.EnableDiagnostic = true;
                BindingUserInterface.EnableUpdateFTP = true;
                BindingUserInterface.EnableSettings = true;
                BindingUserInterface.EnableBlink = true;
            }

            else
            {
                BindingUserInterface.EnableFolderFTP = false;
                BindingUserInterface.EnableDiagnostic = false;
                BindingUserInterface.EnableUpdateFTP = false;
                BindingUserInterface.EnableSettings = false;
                BindingUserInterface.EnableBlink = false;
            }
        }

        /// <summary>
        /// Opens the bundled file-transfer client on the selected device's first ETH0 address. The
        /// client is launched after StopCycle and a successful auth check.
        /// </summary>
        private async void Ftp_open_button_Click(object sender, RoutedEventArgs e)
        {
            StopCycle();
            if (await CheckAuth())
            {
                if (selectedCPU.Auth == true)
                {
                    // The executable is expected in a bin folder next to this assembly; if it is
                    // missing, a message is shown and nothing starts.
                    string winscp_path = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + @"\bin\WinSCP.exe";


                    if (!File.Exists(winscp_path))
                    {
                        MessageBox.Show("Отсутствует файл программы WinSCP.exe\n" +
                                    "Загрузите portable версию WinSCP по ссылке https://winscp.net/eng/downloads.php \n" +
                                    "и распакуйте в папку bin в рабочей директории программы Fallover.\n" +
                                    "Либо обратитесь в службу поддержки.");
                        return;
                    }

                    try
                    {
                        id_eth0 = DeviceList.SelectedItems[0].GetType().GetProperty("ETH0").GetValue(DeviceList.SelectedItem, null).ToString();
                        // Empty entries are dropped from the split, and the first address must
                        // parse as an IP address, or the launch is skipped with a log entry.
                        eth0Addresses = id_eth0.Split(new string[] { "|" }, StringSplitOptions.RemoveEmptyEntries);

                        if (!System.Net.IPAddress.TryParse(eth0Addresses[0], out System.Net.IPAddress ftpAddress))
                        {
                            logger.LogWrite(LogWriter.logLevel.Testing, "Invalid FTP address.");
                            return;
                        }

                        // Because && binds tighter than ||, FTPS with explicit TLS is chosen when
                        // the device has CODESYS and meets MIN_VERSION_CODESYS_WINSCP, or when the
                        // version meets MIN_VERSION_ISAGRAF_WINSCP alone. Every other case uses
                        // plain FTP.
                        if (selectedCPU.DeviceHasCodesys() && DeviceListViewFromCPU[DeviceList.SelectedIndex].SwVersion.VersionIsFreshEnough(OthersParameters.MIN_VERSION_CODESYS_WINSCP) ||
                            DeviceListViewFromCPU[DeviceList.SelectedIndex].SwVersion.VersionIsFreshEnough(OthersParameters.MIN_VERSION_ISAGRAF_WINSCP))
                        {
                            cmd = "\"" + winscp_path + "\" ftps://FTP_USER:FTP_PASSWORD@" + ftpAddress + ":21/ /explicit";
                        }
                        else
                        {
                            cmd = "\"" + winscp_path + "\" ftp://FTP_USER:FTP_PASSWORD@" + ftpAddress + ":21/ ";
                        }

                        logger.LogWrite(LogWriter.logLevel.Testing, "Я тут: " + cmd);
                        // Started through cmd with shell execute and not waited for, so the client
                        // keeps running on its own.
                        ProcessStartInfo start_info = new ProcessStartInfo
                        {
                            UseShellExecute = true,
                            FileName = @"C:\Windows\System32\cmd.exe",
                            Arguments = "/C " + cmd,
                            WindowStyle = ProcessWindowStyle.Hidden
                        };

                        Process process = Process.Start(start_info);

                        logger.LogWrite(LogWriter.logLevel.Testing, $"finally: {process}");
                    }
                    catch (ArgumentOutOfRangeException ex)
                    {
                        logger.LogWrite(LogWriter.logLevel.None, "!!! Open FTP exception occured.");
                        logger.LogWrite(LogWriter.logLevel.Testing, ex.ToString());
                    }
                }
            }
        }

        /// <summary>
        /// Queues "start diag collection" for the selected device once the auth check succeeds and
        /// Auth is true.
        /// </summary>
        private async void Apply_diagnostic_patch_button_Click(object sender, RoutedEventArgs e)
        {
            if (await CheckAuth())
            {
                if (selectedCPU.Auth == true)
                {
                    try
                    {
                        if (selectedCPU == null)
                        {
                            return;
                        }
                        StopCycle();

                        // Five seconds later blinkLengthTimer's tick runs StopCycle, which also
                        // clears the handler's queue.
                        blinkLengthTimer.Start();

                        pcapHandler.RequestEnqueue(selectedCPU, "start diag collection", OthersParameters.ANSWER_TIMEOUT);
                        logger.LogWrite(LogWriter.logLevel.Testing, "****Apply_diagnostic_patch_button.****");
                    }
                    catch (Exception ex)
                    {
                        logger.LogWrite(LogWriter.logLevel.None, "Apply diagnostic patch exception occured.");
                        logger.LogWrite(LogWriter.logLevel.Testing, ex.ToString());
                    }
                }
            }
        }
        /// <summary>
        /// Queues "apply system patch". CheckAuth's return value is not used; the command is queued
        /// only when selectedCPU.Auth is true after the check.
        /// </summary>
        private async void Apply_system_patch_button_Click(object sender, RoutedEventArgs e)
        {
            await CheckAuth();
            if (selectedCPU.Auth == true)
            {
                try
                {
                    if (selectedCPU == null)
                    {
                        return;
                    }
                    StopCycle();

                    // As with the diagnostic patch, StopCycle runs five seconds later and clears
                    // the handler's queue.
                    blinkLengthTimer.Start();
                    pcapHandler.RequestEnqueue(selectedCPU, "apply system patch", OthersParameters.ANSWER_TIMEOUT);
                    logger.LogWrite(LogWriter.logLevel.Debug, "****Apply_system_patch_button.****");
                }
                catch (Exception ex)
                {
                    logger.LogWrite(LogWriter.logLevel.None, "Apply diagnostic patch exception occured.");
                    logger.LogWrite(LogWriter.logLevel.Testing, ex.ToString());
                }
            }
        }

        /// <summary>
        /// Disables the main window while checking and re-enables it on every exit; a timeout
        /// returns false.
        /// </summary>
        private async Task<bool> CheckAuth()
        {
            BindingUserInterface.MainWindowGroupEnabled(false);
            // When the selected row has the auth check turned off, the device is simply marked as
            // authorized.
            if (DeviceListViewFromCPU[DeviceList.SelectedIndex].AuthCheckIsEnabled)
            {
                Cursor = Cursors.Wait;

                // Keeps WrongAnswerReceived quiet while the password check's answer is pending.
                isCheckingAuth = true;
                if (selectedCPU.Auth == false)
                {

                    // A fresh completion source is created before the request is queued, so the
                    // answer or timeout for this check completes this instance.
                    waitingForAnswerTCS = new TaskCompletionSource<bool>();
                    pcapHandler.RequestEnqueue(selectedCPU, "check password ", OthersParameters.ANSWER_TIMEOUT);
                    pcapHandler.CheckQueue();

                    await waitingForAnswerTCS.Task;

                    // True means an answer arrived, and Auth takes its ok/fail outcome from
                    // result. False means a timeout, so the method returns false and re-enables
                    // the main window.
                    if (waitingForAnswerTCS.Task.Result)
                    {
                        selectedCPU.Auth = result;
                    }
                    else
                    {
                        isCheckingAuth = false;
                        Cursor = Cursors.Arrow;
                        BindingUserInterface.MainWindowGroupEnabled(true);
                        return false;
                    }
                }

                // A device that is still not authorized gets the modal password window, owned like
                // the other dialogs, and its dialog result becomes Auth.
                if (selectedCPU.Auth == false)
                {
                    AuthWindow authWindow = new AuthWindow
                    {
                        cpu = selectedCPU,
                        pcapHandler = pcapHandler
                    };
                    try
                    {
                        if (Form.ActiveForm != null)
                        {
                            authWindow.SetOwner(Form.ActiveForm);
                        }
                        else
                        {
                            authWindow.Owner = Window.GetWindow(this);
                        }
                    }
                    catch (NullReferenceException)
                    {
                        authWindow.Owner = Window.GetWindow(this);
                    }
                    selectedCPU.Auth = authWindow.ShowDialog().Value;

                }

                // The row's lock icon follows the auth result. Binding the list again and calling
                // Refresh re-reads the rows, so the new icon is shown.
                DeviceListViewFromCPU.First(x => x.Key == selectedCPU.tableKey).ImageSource =
                    selectedCPU.Auth ? "Resources/lockAuthOK.png" : "Resources/lockAuthClosed.png";

                DeviceList.ItemsSource = DeviceListViewFromCPU;
                DeviceList.Items.Refresh();
                isCheckingAuth = false;

                Cursor = Cursors.Arrow;
            }
            else
            {
                selectedCPU.Auth = true;
            }

            BindingUserInterface.MainWindowGroupEnabled(true);
            return true;
        }
    }
}
