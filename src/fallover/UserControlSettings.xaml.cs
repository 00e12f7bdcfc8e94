/*
 * Settings window for one networked controller. It reads and changes the controller's network,
 * route, time, NTP, syslog, allowed-IP, application, password and encryption settings by queuing
 * short text commands through the pcap handler. The device's replies come back through the public
 * UpdateForm, UpdateEthForm, UpdateRouteList and ReceiveEncryptSettings methods. Each reply is
 * split on ';' and dispatched on its first field, and a reply that reports a count queues one
 * further request per item. GetAllDataAndUpdateUi must run first because it sets currentCPU, which
 * almost every method reads. Scratch fields such as currentParams, sendCommand and accepted are
 * shared by all parsers and senders, and bound collections are changed only inside uiContext.Send.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using MK500IODevices;
using StaticNames;
using TimeZoneConverter;

namespace fallover
{
    public partial class UserControlSettings : Window
    {
        /// <summary>
        /// Date part of the device time (day, month, year) as split by SetIncomingTime.
        /// </summary>
        private List<string> currentDTParams;
        /// <summary>
        /// Together with GatewayInterfaceName, records which interface owns the default gateway. It
        /// is set by the first eth reply with use-gateway on, or by the first checkbox check. It is
        /// cleared only when that same interface is unchecked.
        /// </summary>
        private bool GatewayIsChecked;
        private string GatewayInterfaceName;
        /// <summary>
        /// Per-reply map from field names ("ip", "mask", "mac" and others) to text values, built in
        /// PrepareEthForm and read by InitEthForm.
        /// </summary>
        private Dictionary<string, string> ether;
        private Mediator mediator;
        private Functions functions;
        /// <summary>
        /// Outgoing channel: every command in this window is queued with RequestEnqueue along with
        /// a reply timeout. The wait form relies on its queue count and the queueIsReady flag.
        /// </summary>
        private SharpPcapHandler pcapHandler;
        /// <summary>
        /// Device this window edits, assigned in GetAllDataAndUpdateUi. It must be set before any
        /// reply is parsed or command queued, since both read it.
        /// </summary>
        private CPU50x_LLDPDevice currentCPU;
        /// <summary>
        /// When true, secondary (SE) addresses and the Datalink interface are validated, exchanged
        /// with the ACP side and required before saving.
        /// </summary>
        public bool failoverSupports;
        public bool readyToAcceptMessages;
        /// <summary>
        /// Shared result of the Prepare* parsers, reset to false at the start of each call.
        /// </summary>
        public bool accepted;
        /// <summary>
        /// Set from the PLCConfigServer version in the apps_version reply. GetRsyslogData sends
        /// nothing while it is false.
        /// </summary>
        public bool rsyslogSupport;
        public int counter;
        /// <summary>
        /// Row index of the interface whose gateway checkbox was last handled by CheckGateway.
        /// </summary>
        private int indexTagGateway;
        private int maxRoutes;
        /// <summary>
        /// MAC address as received: an unsigned decimal number in field 4 of an eth reply.
        /// </summary>
        private ulong tmac;
        /// <summary>
        /// The four uint fields hold numeric forms produced by functions.isIpAcceptible and
        /// isIpMaskAcceptible during CheckAllEthernetAddresses. The three address fields are zeroed
        /// for each interface that is added to the subnet lists.
        /// </summary>
        private uint ip_;
        private uint ip_sec_;
        private uint mask_;
        private uint gateway_;
        /// <summary>
        /// Interface count from an eth_count reply, or the per-extension count looked up in
        /// ExtsEths for an exts reply.
        /// </summary>
        private int maxEth;
        /// <summary>
        /// Shared text of the command being sent. Each sender overwrites it and queues it at once,
        /// so no value is expected to survive between calls.
        /// </summary>
        private string sendCommand;
        private string ntp;
        private string plcstack;
        private string eth_name;
        private string eth_alias;
        /// <summary>
        /// Hex digits of the MAC, left-padded to 12 characters before being split into six pairs
        /// for hexMac.
        /// </summary>
        private string input;
        private string hexMac;
        private string extProductCode;
        private string powerlinkEth;
        /// <summary>
        /// Text copies of the addresses checked for the current interface. An empty ip_alias means
        /// no primary address was checked, and then the interface is left out of the subnet
        /// comparison.
        /// </summary>
        private string ip_alias;
        private string ip_sec_alias;
        private string ip_gateway_alias;
        /// <summary>
        /// PLC stack version from field 11 of apps_version, split on '+' into overall, FPGA and
        /// extension FPGA parts.
        /// </summary>
        private string[] versions;
        private string[] currentRsyslogParams;
        /// <summary>
        /// True only for a non-simulator whose PLCConfigServer version supports allowed IPs. It
        /// decides whether the allowed-IP list is sent on network save.
        /// </summary>
        private bool allowedIpSupport;
        /// <summary>
        /// Set from the apps_version reply. GetEncryptSettings queues nothing while it is false.
        /// </summary>
        private bool opcUaSupport;
        private StaticRouteForm routeForm;
        private AllowedIpForm allowedIpForm;
        private ComboboxItem comboboxItem;
        /// <summary>
        /// Synchronization context captured while the window is built. Every change to a bound
        /// collection is posted through Send, which runs the change synchronously on that context
        /// whatever thread parses the reply.
        /// </summary>
        public SynchronizationContext uiContext;
        public WaitingForm waitForm;
        private WindowInteropHelper helper;
        /// <summary>
        /// Combo selections saved by RefreshCombos before the item lists are cleared, and written
        /// back after they are refilled.
        /// </summary>
        private string selectedValueIP;
        private string selectedValueDatalinkIP;
        private string selectedValueUplinkIP;
        private string selectedValuePowerlinkIP;
        public bool waitFormIsRunning;
        /// <summary>
        /// Queue length read by ShowWaitForm, used as the wait form's step count.
        /// </summary>
        private int currentQueueCnt;
        private string newPassword;
        private string newPasswordFTP;
        /// <summary>
        /// Created by GetAllowedIpServiceStatusFromDevice and completed by the two-field allowed_ip
        /// reply in PrepareForm with whether the service is on.
        /// </summary>
        public TaskCompletionSource<bool> waitingForAllowedIpStatusTCS;
        /// <summary>
        /// Completed, when it exists, by the allowed_ip_count reply.
        /// </summary>
        public TaskCompletionSource<bool> waitingForAllowedIpCountTCS;
        /// <summary>
        /// Created and awaited by ActionSetPassword. This class does not complete it; its Boolean
        /// result decides whether a message is shown, and taskResult decides which message.
        /// </summary>
        public TaskCompletionSource<bool> waitingForAnswerTCS;
        public bool taskResult;

        private List<string> appsVersion = new List<string>();
        private List<string> appsState = new List<string>();
        private List<string> currentParams = new List<string>();
        private List<string> currentRsyslogParamsIP = new List<string>();
        /// <summary>
        /// Interfaces that currently use a gateway, keyed by alias, with the row index as value.
        /// Saving is refused while it holds more than one entry.
        /// </summary>
        private Dictionary<string, int> gatewayInterfaces = new Dictionary<string, int>();
        public Dictionary<string, string> controlInfo = new Dictionary<string, string>();
        /// <summary>
        /// apps_state and apps_versions are keyed by the display names used in the application
        /// table. A state of "-100" marks an entry the device did not report, and
        /// AddAppStateViewItem leaves such entries out.
        /// </summary>
        private Dictionary<string, string> apps_state = new Dictionary<string, string>();
        private Dictionary<string, string> apps_versions = new Dictionary<string, string>();

        /// <summary>
        /// One row per accepted eth reply, in reply order. UpdateAllData clears it and the eth
        /// replies rebuild it.
        /// </summary>
        private ObservableCollection<InterfacesSettings> InterfacesData { get; set; } =
            new ObservableCollection<InterfacesSettings>();

        private ObservableCollection<ApplicationStatus> ApplicationData { get; set; } =
            new ObservableCollection<ApplicationStatus>();

        private ObservableCollection<UserApplicationIsagrafMessages> IsagrafData { get; set; } =
            new ObservableCollection<UserApplicationIsagrafMessages>();

        private LogWriter logger = LogWriter.SingletonPoint;
        private InterfacesSettings controlFromDataACP = new InterfacesSettings();
        /// <summary>
        /// "ISaGRAF", "Codesys", or empty when neither is detected. It is used as a dictionary key
        /// for the runtime's state and version and appears in the delete-program prompt.
        /// </summary>
        private string envCPU = string.Empty;
        /// <summary>
        /// Copied into each interface row when the row is created, so setting it later affects only
        /// rows built afterwards.
        /// </summary>
        private Visibility interfaceOffVisibility = Visibility.Collapsed;
        /// <summary>
        /// Maps interface alias to device tag name (for example "eth_1"). Allowed-IP rows store the
        /// alias, which is turned back into the tag when sending. Replies are mapped from tag to
        /// alias with a reverse lookup.
        /// </summary>
        private Dictionary<string, string> InterfacesListToAddAllowedIP = new Dictionary<string, string>();

        public BindingSettingsWindow BindingUserInterface { get; set; } = new BindingSettingsWindow();

        /// <summary>
        /// Log category tokens. ApplyRsyslogData looks each one up in the rsyslog reply, and
        /// SetRsyslogData_Click sends the same tokens for the ticked boxes.
        /// </summary>
        private List<string> rsyslogSearchRules = new List<string>
            {"err", "auth", "authp", "ftp", "lnk", "plc", "rnt", "dmn", "chro", "mmc", "upd"};

        private readonly List<string> bootloaderMode = new List<string> {"Ручной", "Автоматический"};
        private List<string> currentNTPParams = new List<string>();
        /// <summary>
        /// fullList gains one alias/tag item per eth reply. filteredList is rebuilt from it by
        /// FilterInterfacesList and feeds the interface combos.
        /// </summary>
        private List<ComboboxItem> fullList = new List<ComboboxItem>();
        private List<ComboboxItem> filteredList = new List<ComboboxItem>();
        /// <summary>
        /// Count text from the last allowed_ip_count reply.
        /// </summary>
        public string allowedIpCount = "";

        public UserControlSettings(SharpPcapHandler pcap, UserControlMainWindow netDevices,
            CPU50x_LLDPDevice.ListViewData cpu)
        {
            Cursor = Cursors.Wait;
            pcapHandler = pcap;
            // Inserts the "All" entry, tied to tag "eth_0", before any interface alias. The add
            // and edit dialogs list these keys, and the add dialog preselects index 0.
            InterfacesListToAddAllowedIP.Add("All", "eth_0");
            UserControlSettingsInit(netDevices);
            // The password tab is hidden when the device reports no authentication check or is a
            // simulator.
            if (!cpu.AuthCheckIsEnabled || cpu.IsSimulator)
            {
                BindingUserInterface.AuthSettingsTabVisibility = Visibility.Collapsed;
            }

            // The encryption tab stays visible only for devices whose name contains "503" or
            // "504".
            if (!cpu.Name.Contains("503") && !cpu.Name.Contains("504"))
            {
                BindingUserInterface.EncryptionTabVisibility = Visibility.Collapsed;
            }

            Cursor = Cursors.Arrow;
        }

        /// <summary>
        /// Runs only for a window whose finalization was not suppressed in ActionOnClose. It
        /// empties the pcap handler's request queue and stops its LLDP, ACP and UDP listeners.
        /// </summary>
        ~UserControlSettings()
        {
            pcapHandler.ClearQueue();
            pcapHandler.stopLLDPListener();
            pcapHandler.stopACPListener();
            pcapHandler.stopUDPListener();
        }

        /// <summary>
        /// Builds the binding model and hooks events. InitRsyslogTable relies on uiContext captured
        /// at the start, and DataContext is set only after the bound collections exist. The two
        /// event subscriptions here are undone in ActionOnClose.
        /// </summary>
        private void UserControlSettingsInit(UserControlMainWindow netDevices)
        {
            // Captured on the thread that constructs the window. Any later Send marshals back to
            // this context.
            uiContext = SynchronizationContext.Current;
            mediator = netDevices.mediator;
            functions = new Functions();
            BindingUserInterface.DataGridRoute = new ObservableCollection<Route>();
            BindingUserInterface.EthFormData = new ObservableCollection<InterfacesSettings>();
            BindingUserInterface.RsyslogNetworkSettings = new ObservableCollection<RsyslogIpSettings>();
            BindingUserInterface.BootloaderMode = bootloaderMode;
            BindingUserInterface.VisibilityStandalone =
                netDevices.standalone ? Visibility.Collapsed : Visibility.Visible;
            InitializeComponent();
            InitRsyslogTable();
            DataContext = BindingUserInterface;
            BindingUserInterface.StateNtpServerText = "Выключен";
            // The ACP side pushes addresses into the selected interface rows through
            // ReceiveFailoverDataFromACP.
            mediator.OnSendDataToCPU += ReceiveFailoverDataFromACP;
            // When the handler's queue drains, AllowRefresh re-enables the refresh button and
            // fills the load bar.
            pcapHandler.queueIsEmpty += AllowRefresh;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            PasswordInfoTextBlock.Text =
                "Минимальное допустимое количество символов пароля — 10. \nПароль должен содержать символы трёх из четырёх следующих категорий: буквы латинского алфавита, цифры, символы разного регистра, специальные символы.";
        }

        private void InitRsyslogTable()
        {
            uiContext.Send(_ =>
            {
                for (var index = 0; index < RsyslogRules.countIpRsyslog; index++)
                {
                    BindingUserInterface.RsyslogNetworkSettings.Add(new RsyslogIpSettings
                    {
                        Index = index, CheckIP = false, AddressIP = "127.0.0.1", PortIP = "80", StatusIP = "---",
                        CheckCPU = false
                    });
                }
            }, null);
        }

        /// <summary>
        /// Queue-empty handler: it marks loading finished and sets the NTP start/stop buttons from
        /// the last reported NTP state.
        /// </summary>
        private void AllowRefresh(object sender, EventArgs e)
        {
            BindingUserInterface.EnableRefreshButton = true;
            BindingUserInterface.LoadBarValue = 100;
            SetStateButtons();
        }

        /// <summary>
        /// Keeps exactly one NTP action enabled. For example, state text "Выключен" enables
        /// EnableNTP and disables DisableNTP, and any other text does the reverse.
        /// </summary>
        private void SetStateButtons()
        {
            BindingUserInterface.EnableNTP = BindingUserInterface.StateNtpText == "Выключен";
            BindingUserInterface.DisableNTP = !BindingUserInterface.EnableNTP;
        }

        /// <summary>
        /// Entry point after construction. It stores the device and queues the first batch of
        /// requests: interfaces, routes, extensions, application state and version, first runtime
        /// message, NTP, time and time zone. It then sets access flags and the title. The replies
        /// are handled later through the public Update* methods.
        /// </summary>
        public void GetAllDataAndUpdateUi(CPU50x_LLDPDevice cpu)
        {
            failoverSupports = cpu.getIsFailoverSupport();
            currentCPU = cpu;
            GetEthernetFromDevice();
            GetRoutesFromDevice();
            GetExtsFromDevice();
            GetAppsStateAndVersion();
            GetLastIsagrafMessage();
            InitDateTimeData();
            InitEncryptMenuItem();
            SetIoBootloaderAccess();
            DetectCPUEnv();
            BindingUserInterface.Title = "Настройки " + currentCPU.getCpuTypeName() + " Серийный # " +
                                         currentCPU.getSerialNumber();
        }

        public void SetOwner(System.Windows.Forms.Form ownerForm)
        {
            // Makes a Windows Forms form the owner of this WPF window through its native handle.
            helper = new WindowInteropHelper(this) {Owner = ownerForm.Handle};
        }

        /// <summary>
        /// Hides the NTP server, NTP sync and FTP password controls. Only the apps_version branch
        /// of PrepareForm shows them again, once the PLCConfigServer version reaches the matching
        /// minimum.
        /// </summary>
        private void DetectCPUEnv()
        {
            BindingUserInterface.NTPserverControlsVisibility = Visibility.Collapsed;
            BindingUserInterface.NTPsyncControlsVisibility = Visibility.Collapsed;
            BindingUserInterface.FTPpasswordControlsVisibility = Visibility.Collapsed;
            if (currentCPU.DeviceHasIsagraf())
            {
                envCPU = "ISaGRAF";
            }
            else if (currentCPU.DeviceHasCodesys())
            {
                envCPU = "Codesys";
            }

            BindingUserInterface.EnvLogRuleContent = envCPU;
        }

        public bool UpdateForm(string data)
        {
            return PrepareForm(data);
        }

        public bool UpdateEthForm(string ethData)
        {
            return PrepareEthForm(ethData);
        }

        public bool UpdateRouteList(string routeData)
        {
            return PrepareRouteList(routeData);
        }

        /// <summary>
        /// Main reply parser. It splits the message on ';' and branches on the first field. It
        /// returns true when the reply kind is recognised, even if parsing it fails and is logged.
        /// It returns false for messages shorter than 3 characters, unknown tags, "exts" from
        /// devices other than 503/504, and "get rsyslog" from a 545. Example: "eth_count;3" queues
        /// "get eth_1;", "get eth_2;" and "get eth_3;".
        /// </summary>
        public bool PrepareForm(string message)
        {
            accepted = false;
            if (message.Length < 3)
            {
                return accepted;
            }

            // currentParams is a field shared with PrepareEthForm, PrepareRouteList and
            // SetIncomingNTP, so its contents hold only until the next parse.
            currentParams = message.Split(';').ToList();

            if (currentParams[0] == "eth_count")
            {
                BindingUserInterface.LoadBarValue = 10;
                accepted = true;
                try
                {
                    // A non-numeric count throws here. The exception is caught below, logged, and
                    // the reply still counts as accepted.
                    maxEth = Convert.ToInt32(currentParams[1]);
                    for (var index = 1; index <= maxEth; index++)
                    {
                        sendCommand = "get eth_" + index.ToString() + ";";
                        pcapHandler.RequestEnqueue(currentCPU, sendCommand, OthersParameters.ANSWER_TIMEOUT);
                    }

                    // For 503/504 devices the combos are cleared and specials requested in the
                    // exts branch, after the extension interfaces are queued. Other devices do it
                    // here.
                    if (!currentCPU.isDeviceCPU503() && !currentCPU.isDeviceCPU504())
                    {
                        ClearInterfaceCombos();
                        GetSpecialsFromDevice();
                    }
                }
                catch (Exception ex)
                {
                    logger.LogWrite(LogWriter.logLevel.None, "Error Eth count exception occured.");
                    logger.LogWrite(LogWriter.logLevel.Testing, ex.ToString());
                }
            }
            else if (currentParams[0] == "exts")
            {
                if (currentCPU.isDeviceCPU503() || currentCPU.isDeviceCPU504())
                {
                    accepted = true;
                    try
                    {
                        // Field ext (1-based) is the product code of extension ext, capped at
                        // CPU503_maxExts. With M = CPU503_maxEthInExt and 3 ports found for
                        // extension 2, the loop requests eth_(2M+1) through eth_(2M+3).
                        for (var ext = 1; ext <= Math.Min(currentParams.Count - 1, CPU50x_LLDPDevice.CPU503_maxExts); ext++)
                        {
                            extProductCode = currentParams[ext];
                            currentCPU.setExtProductCode(ext, extProductCode);
                            maxEth = 0;
                            // An unknown product code leaves maxEth at 0, so no port of that
                            // extension is requested.
                            currentCPU.ExtsEths.TryGetValue(extProductCode, out maxEth);
                            if (maxEth > 0)
                            {
                                for (var index = ext * CPU50x_LLDPDevice.CPU503_maxEthInExt + 1; index <= ext * CPU50x_LLDPDevice.CPU503_maxEthInExt + maxEth; index++)
                                {
                                    sendCommand = "get eth_" + index.ToString() + ";";
                                    pcapHandler.RequestEnqueue(currentCPU, sendCommand, OthersParameters.ANSWER_TIMEOUT);
                                }
                            }
                        }

                        ClearInterfaceCombos();
                        GetSpecialsFromDevice();
                    }
                    catch (Exception ex)
                    {
                        logger.LogWrite(LogWriter.logLevel.None, "Error Exts data exception occured.");
                        logger.LogWrite(LogWriter.logLevel.Testing, ex.ToString());
                    }
                }
            }
            else if (currentParams[0] == "mask_ip_addresses")
            {
                accepted = true;
                // Any value other than "0" means masking is on. EnableMaskIps turns the checkbox
                // back on after MaskIpsBox_Click disabled it while waiting for this reply.
                BindingUserInterface.MaskIps = currentParams[1] != "0";
                BindingUserInterface.EnableMaskIps = true;
            }
            else if (currentParams[0] == "route_count")
            {
                BindingUserInterface.LoadBarValue = 30;
                accepted = true;
                try
                {
                    // Empties the route grid and resets its edit state before the route_N replies
                    // start adding rows.
                    InitRouteListView();
                    maxRoutes = Convert.ToInt32(currentParams[1]);
                    if (maxRoutes == 0)
                    {
                        logger.LogWrite(LogWriter.logLevel.Debug, "Get route count: 0");
                    }

                    for (var index = 1; index <= maxRoutes; index++)
                    {
                        sendCommand = "get route_" + index.ToString() + ";";
                        pcapHandler.RequestEnqueue(currentCPU, sendCommand, OthersParameters.ANSWER_TIMEOUT);
                    }
                }
                catch (Exception ex)
                {
                    logger.LogWrite(LogWriter.logLevel.None, "Route count exception occured.");
                    logger.LogWrite(LogWriter.logLevel.Testing, ex.ToString());
                }
            }
            else if (currentParams[0] == "specials")
            {
                accepted = true;
                ProcessSpecialsInfo(currentParams);
            }
            else if (currentParams[0].Contains("allowed_ip"))
            {
                accepted = true;
                if (currentParams[0] == "allowed_ip_count")
                {
                    allowedIpCount = currentParams[1];
                    // Only the count TCS is checked for null. It need not exist, since a plain
                    // refresh also sends the count request.
                    waitingForAllowedIpCountTCS?.TrySetResult(true);
                    for (var index = 1; index <= int.Parse(currentParams[1]); index++)
                    {
                        sendCommand = "get allowed_ip" + string.Format("_{0}", index);
                        pcapHandler.RequestEnqueue(currentCPU, sendCommand, OthersParameters.ANSWER_TIMEOUT);
                    }
                }
                else if (currentParams.Count == 5)
                {
                    // The row number is the current row count plus one. The device tag in field 3
                    // is turned back into an alias with a reverse lookup, and a tag with no alias
                    // yields a null interface name.
                    AddAllowedIpToList((BindingUserInterface.DataGridAllowedIP.Count + 1).ToString(),
                        currentParams[1], currentParams[2],
                        InterfacesListToAddAllowedIP.FirstOrDefault(x => x.Value == currentParams[3]).Key,
                        currentParams[4] == "1");
                }
                else if (currentParams.Count == 2)
                {
                    if (currentParams[1] == "1")
                    {
                        BindingUserInterface.ChangeAllowedIpStatusTbContent = "Включён";
                        BindingUserInterface.ChangeAllowedIpStatusButtonContent = "Выключить";
                        BindingUserInterface.AllowedIpTableIsEnabled = true;
                    }
                    else
                    {
                        BindingUserInterface.ChangeAllowedIpStatusTbContent = "Выключен";
                        BindingUserInterface.ChangeAllowedIpStatusButtonContent = "Включить";
                        BindingUserInterface.AllowedIpTableIsEnabled = false;
                    }

                    // Completes the task awaited in GetAllowedIpServiceStatusFromDevice with
                    // whether the table is enabled, which lets ChangeAllowedIpState finish.
                    waitingForAllowedIpStatusTCS.TrySetResult(BindingUserInterface.AllowedIpTableIsEnabled);
                }
            }
            else if (currentParams[0] == "ntp")
            {
                accepted = true;
                ntp = "";
                try
                {
                    // Rejoins fields 1..end with a trailing ';' for SetIncomingNTP. Example:
                    // "ntp;srv1;;1;0;1" becomes "srv1;;1;0;1;", which gives primary srv1, no
                    // secondary, client on, server off and sync on.
                    for (var index = 1; index <= currentParams.Count - 1; index++)
                    {
                        ntp = ntp + currentParams[index] + ";";
                    }

                    SetIncomingNTP(ntp);
                }
                catch (Exception ex)
                {
                    logger.LogWrite(LogWriter.logLevel.None, "Can't get NTP.");
                    logger.LogWrite(LogWriter.logLevel.Testing, ex.ToString());
                }

                SetIncomingNTP(ntp);
            }
            else if (currentParams[0] == "currentdt")
            {
                BindingUserInterface.LoadBarValue = 70;
                accepted = true;
                try
                {
                    SetIncomingTime(currentParams[1]);
                }
                catch (Exception ex)
                {
                    logger.LogWrite(LogWriter.logLevel.None, "Data Time Error occured.");
                    logger.LogWrite(LogWriter.logLevel.Testing, ex.ToString());
                }
            }
            else if (currentParams[0] == "currenttz")
            {
                accepted = true;
                try
                {
                    SetIncomingTimeZone(currentParams[1]);
                }
                catch (Exception ex)
                {
                    logger.LogWrite(LogWriter.logLevel.None, "Time Zone Error occured.");
                    logger.LogWrite(LogWriter.logLevel.Testing, ex.ToString());
                }
            }
            else if (currentParams[0] == "apps_state")
            {
                // Positional states: 1 bus driver, 2 broker, 3 serial monitor, 4 config server, 5
                // runtime (keyed by envCPU), 6 ISaVM (ISaGRAF only), 7 indicator, 8 and 9
                // Powerlink CN/MN when more than 9 fields, 10 diagnostics when more than 10. The
                // overall and FPGA rows start at "0" and "-100" until apps_version fills them.
                BindingUserInterface.LoadBarValue = 50;
                accepted = true;
                appsState = currentParams;
                apps_state["Общая версия"] = "0";
                apps_state["Версия ПЛИС"] = "-100";
                apps_state["Версия ПЛИС ext"] = "-100";
                apps_state["PLCBusDriver"] = appsState[1];
                apps_state["NanoBroker"] = appsState[2];
                apps_state["PLCSerialMonitor"] = appsState[3];
                apps_state["PLCConfigServer"] = appsState[4];
                apps_state[envCPU] = appsState[5];
                if (currentCPU.DeviceHasIsagraf())
                {
                    apps_state["ISaVM"] = appsState[6];
                }

                apps_state["PLCIndicate"] = appsState[7];
                if (currentParams.Count > 9)
                {
                    apps_state["PLCPowerlink_CN"] = appsState[8];
                    apps_state["PLCPowerlink_MN"] = appsState[9];
                }
                else
                {
                    apps_state["PLCPowerlink_CN"] = "-100";
                    apps_state["PLCPowerlink_MN"] = "-100";
                }

                apps_state["PLCDiag"] = currentParams.Count > 10 ? appsState[10] : "-100";
            }
            else if (currentParams[0] == "apps_version")
            {
                // Same positional layout as apps_state, plus field 11, the stack string
                // "overall+FPGA+extFPGA". Example: "1.2+45" sets overall 1.2 and FPGA 45 with
                // state "0", while the extension FPGA row stays "-100" and is left out of the
                // table.
                accepted = true;
                appsVersion = currentParams;
                apps_versions["PLCBusDriver"] = appsVersion[1];
                apps_versions["NanoBroker"] = appsVersion[2];
                apps_versions["PLCSerialMonitor"] = appsVersion[3];
                apps_versions["PLCConfigServer"] = appsVersion[4];
                apps_versions[envCPU] = appsVersion[5];
                apps_versions["PLCIndicate"] = appsVersion[7];
                if (currentParams.Count > 9)
                {
                    apps_versions["PLCPowerlink_CN"] = appsVersion[8];
                    apps_versions["PLCPowerlink_MN"] = appsVersion[9];
                }
                else
                {
                    apps_versions["PLCPowerlink_CN"] = "0.0.0.0";
                    apps_versions["PLCPowerlink_MN"] = "0.0.0.0";
                }

                if (currentParams.Count > 10)
                {
                    apps_versions["PLCDiag"] = appsVersion[10];
                }
                else
                {
                    // With no diagnostics field, the diagnostics state is also forced to "-100" so
                    // AddAppStateViewItem skips that row.
                    apps_state["PLCDiag"] = "-100";
                    apps_versions["PLCDiag"] = "0.0.0.0";
                }

                if (currentParams.Count > 11)
                {
                    plcstack = appsVersion[11];
                    versions = plcstack.Split('+');
                    apps_versions["Общая версия"] = versions[0];
                    if (versions.Length > 1)
                    {
                        apps_versions["Версия ПЛИС"] = versions[1];
                        apps_state["Версия ПЛИС"] = "0";
                    }

                    if (versions.Length > 2)
                    {
                        apps_versions["Версия ПЛИС ext"] = versions[2];
                        apps_state["Версия ПЛИС ext"] = "0";
                    }
                }
                else
                {
                    apps_state["Общая версия"] = "-100";
                    apps_state["Версия ПЛИС"] = "-100";
                    apps_state["Версия ПЛИС ext"] = "-100";
                    apps_versions["Общая версия"] = "0.0.0.0";
                    apps_versions["Версия ПЛИС"] = "0.0.0.0";
                    apps_versions["Версия ПЛИС ext"] = "0.0.0.0";
                }

                if (currentCPU.DeviceHasIsagraf())
                {
                    apps_versions["ISaVM"] = appsVersion[6];
                }

                // From here on, features are switched on by comparing the PLCConfigServer version
                // with the minimum versions in OthersParameters: syslog, NTP server, FTP password,
                // NTP sync, interface off, IP masking, OPC UA and allowed IPs.
                rsyslogSupport = apps_versions["PLCConfigServer"].VersionIsFreshEnough(OthersParameters.PLC_CONFIG_SERVER_MIN_RSYSLOG);
                GetRsyslogData();
                if (apps_versions["PLCConfigServer"].VersionIsFreshEnough(OthersParameters.PLC_CONFIG_SERVER_MIN_NTPSERVER_CONFIG))
                {
                    BindingUserInterface.NTPserverControlsVisibility = Visibility.Visible;
                }

                if (apps_versions["PLCConfigServer"].VersionIsFreshEnough(OthersParameters.PLC_CONFIG_SERVER_MIN_FTP_PASSWORD_CHANGE))
                {
                    BindingUserInterface.FTPpasswordControlsVisibility = Visibility.Visible;
                }

                if (apps_versions["PLCConfigServer"].VersionIsFreshEnough(OthersParameters.PLC_CONFIG_SERVER_MIN_NTP_SYNC))
                {
                    BindingUserInterface.NTPsyncControlsVisibility = Visibility.Visible;
                }

                // Only rows created after this point get the interface-off control, because the
                // value is copied into each row in InitEthForm.
                if (!currentCPU.DeviceIsSimulator() &&
                    apps_versions["PLCConfigServer"].VersionIsFreshEnough(OthersParameters.PLC_CONFIG_SERVER_MIN_INTERFACE_OFF))
                {
                    interfaceOffVisibility = Visibility.Visible;
                }

                if (apps_versions["PLCConfigServer"].VersionIsFreshEnough(OthersParameters.PLC_CONFIG_SERVER_MIN_MASKING))
                {
                    BindingUserInterface.MaskIpsBoxVisibility = Visibility.Visible;
                    currentCPU.MaskIpsSupport = true;
                    // Masking support is recorded on the device object, and the current setting is
                    // requested.
                    GetMaskIps();
                }

                opcUaSupport = apps_versions["PLCConfigServer"].VersionIsFreshEnough(OthersParameters.PLC_CONFIG_SERVER_MIN_OPCUA);
                if (currentCPU.DeviceIsSimulator())
                {
                    // A simulator never gets allowed-IP support, whatever its version.
                    allowedIpSupport = false;
                }
                else
                {
                    allowedIpSupport = apps_versions["PLCConfigServer"].VersionIsFreshEnough(OthersParameters.PLC_CONFIG_SERVER_MIN_ALLOWED_IP);
                }

                BindingUserInterface.AllowedIpSupport = allowedIpSupport;
                if (allowedIpSupport)
                {
                    // The status task is not awaited. Its TCS is created and the request queued
                    // synchronously before its first await, so the status request is queued ahead
                    // of the count request.
                    GetAllowedIpServiceStatusFromDevice();
                    GetAllowedIpCount();
                }

                // Requires at least two state entries and some version entries before the
                // application table is rebuilt.
                if (apps_state.Count > 1 && apps_versions.Count > 0)
                {
                    InitAppsListView();
                }
            }
            else if (currentParams[0] == "first_message")
            {
                accepted = true;
                // first_message starts a fresh list: existing runtime messages are cleared before
                // the first one is added.
                uiContext.Send(_ =>
                {
                    IsagrafData.Clear();
                    BindingUserInterface.IsagrafMessages = IsagrafData;
                }, null);
                try
                {
                    // A message is added only when the reply has exactly six fields: tag,
                    // timestamp, type code, error code, parameter, text.
                    if (currentParams.Count == 6)
                    {
                        AddIsagrafMessageToList(currentParams[1], currentParams[2], currentParams[3],
                            currentParams[4], currentParams[5]);
                    }
                }
                catch (Exception ex)
                {
                    logger.LogWrite(LogWriter.logLevel.None,
                        "Не удалось разобрать FIRST_MESSAGE-сообщение от isagraf.");
                    logger.LogWrite(LogWriter.logLevel.Testing, ex.ToString());
                }
            }
            else if (currentParams[0] == "next_message")
            {
                accepted = true;
                try
                {
                    if (currentParams.Count == 6)
                    {
                        AddIsagrafMessageToList(currentParams[1], currentParams[2], currentParams[3],
                            currentParams[4], currentParams[5]);
                        // Each complete message queues the next request, so messages are pulled
                        // one at a time until a reply arrives without six fields.
                        sendCommand = "get next_message;";
                        pcapHandler.RequestEnqueue(currentCPU, sendCommand, OthersParameters.ANSWER_TIMEOUT);
                    }
                }
                catch (Exception ex)
                {
                    logger.LogWrite(LogWriter.logLevel.None,
                        "Не удалось разбрать NEXT_MESSAGE-сообщение от isagraf.");
                    logger.LogWrite(LogWriter.logLevel.Testing, ex.ToString());
                }
            }
            else if (currentParams[0] == "get rsyslog" && !currentCPU.isDeviceCPU545())
            {
                accepted = true;
                BindingUserInterface.RsyslogEnable = true;
                ApplyRsyslogData(currentParams);
            }

            return accepted;
        }

        /// <summary>
        /// Fills the syslog table from a "get rsyslog" reply. Entries of the form
        /// "ip:&lt;address&gt;:&lt;port&gt;" go into rows in order, remaining rows are reset to
        /// placeholders, the service state is read, and each category checkbox reflects whether its
        /// token is present.
        /// </summary>
        private void ApplyRsyslogData(List<string> logData)
        {
            // Row-aligned copy of the address entries. AddressIpTextChanged indexes it by row to
            // decide whether a row differs from the device.
            currentRsyslogParamsIP = logData.FindAll(x => x.StartsWith("ip:"));
            for (var i = 0; i < RsyslogRules.countIpRsyslog; i++)
            {
                if (i < logData.FindAll(x => x.StartsWith("ip:")).Count)
                {
                    currentRsyslogParams = currentRsyslogParamsIP[i].Split(':');
                    // Send runs synchronously, so the lambda sees the current value of loop
                    // variable i before the loop moves on.
                    uiContext.Send(_ =>
                    {
                        BindingUserInterface.RsyslogNetworkSettings[
                            currentRsyslogParamsIP.IndexOf(currentRsyslogParamsIP[i])] = new RsyslogIpSettings
                        {
                            Index = i, CheckIP = true,
                            AddressIP = IPAddress.Parse(currentRsyslogParams[1]).ToString(),
                            PortIP = currentRsyslogParams[2], StatusIP = "OK", CheckCPU = true
                        };
                    }, null);
                }
                else
                {
                    uiContext.Send(_ =>
                    {
                        // Pads the copy with a dummy entry so every table row has a matching entry
                        // in currentRsyslogParamsIP.
                        currentRsyslogParamsIP.Add("ip:000:000");
                        BindingUserInterface.RsyslogNetworkSettings[i] = new RsyslogIpSettings
                        {
                            Index = i, CheckIP = false, AddressIP = "127.0.0.1", PortIP = "80", StatusIP = "---",
                            CheckCPU = false
                        };
                    }, null);
                }
            }

            // The state flag is taken from the second-to-last field. This fits a reply ending in
            // ';', whose split leaves an empty last element: "...;1;" reads as on.
            BindingUserInterface.RsyslogState = logData[logData.Count - 2] == "1" ? "Включён" : "Выключен";
            // The button offers "Включить" when field 1 is empty or the state is "0". Otherwise it
            // offers "Выключить".
            BindingUserInterface.RsyslogStateContentButton = logData[1] == ""
                ? "Включить"
                : logData[logData.Count - 2] == "0"
                    ? "Включить"
                    : "Выключить";

            // Each checkbox is set only from an exact token match, so "auth" and "authp" do not
            // affect each other.
            foreach (var item in rsyslogSearchRules)
            {
                switch (item)
                {
                    case "err":
                        BindingUserInterface.RsyslogApplicationSoftwareErrorsBool = logData.Exists(x => x == item);
                        break;
                    case "auth":
                        BindingUserInterface.RsyslogAuthorizationBool = logData.Exists(x => x == item);
                        break;
                    case "authp":
                        BindingUserInterface.RsyslogPreferredAuthorizationBool = logData.Exists(x => x == item);
                        break;
                    case "chro":
                        BindingUserInterface.RsyslogChronyBool = logData.Exists(x => x == item);
                        break;
                    case "dmn":
                        BindingUserInterface.RsyslogDaemonBool = logData.Exists(x => x == item);
                        break;
                    case "ftp":
                        BindingUserInterface.RsyslogLogFtpBool = logData.Exists(x => x == item);
                        break;
                    case "rnt":
                        BindingUserInterface.RsyslogIsagrafBool = logData.Exists(x => x == item);
                        break;
                    case "lnk":
                        BindingUserInterface.RsyslogEthBool = logData.Exists(x => x == item);
                        break;
                    case "plc":
                        BindingUserInterface.RsyslogPlcBool = logData.Exists(x => x == item);
                        break;
                    case "mmc":
                        BindingUserInterface.RsyslogSdcardBool = logData.Exists(x => x == item);
                        break;
                    case "upd":
                        BindingUserInterface.RsyslogUpdateBool = logData.Exists(x => x == item);
                        break;
                }
            }
        }

        /// <summary>
        /// Parses one interface reply: 0 tag, 1 primary IP, 2 mask, 3 gateway, 4 MAC as decimal, 5
        /// DHCP, 6 use gateway, 7 link up, 8 secondary IP. A tag starting with "eth" that is too
        /// short or has fewer than ETH_FIELDS_COUNT fields is logged and still reported as
        /// accepted. Anything else returns false.
        /// </summary>
        public bool PrepareEthForm(string ethData)
        {
            accepted = false;
            if (ethData.Length < 3)
            {
                return accepted;
            }

            currentParams = ethData.Split(';').ToList();
            if (currentParams[0].StartsWith("eth") && currentParams[0].Length >= "eth".Length + 1 &&
                currentParams.Count >= EthStateParameters.ETH_FIELDS_COUNT)
            {
                accepted = true;
                // A load bar at 90 or more means an earlier load finished, so the bar restarts at
                // 10 for this batch of interface replies.
                if (BindingUserInterface.LoadBarValue >= 90)
                {
                    BindingUserInterface.LoadBarValue = 10;
                }

                eth_name = currentParams[0];
                eth_alias = currentCPU.getEthAlias(eth_name);
                // IPAddress.Parse turns each address field into dotted text. A malformed field
                // throws out of this method.
                ether = new Dictionary<string, string>
                {
                    {"key", eth_name},
                    {"ip", IPAddress.Parse(currentParams[1]).ToString()},
                    {"ip_sec", IPAddress.Parse(currentParams[8]).ToString()},
                    {"mask", IPAddress.Parse(currentParams[2]).ToString()},
                    {"gateway", IPAddress.Parse(currentParams[3]).ToString()}
                };
                // Example: 75878878429 gives hex "11AABBCCDD" (10 digits), padded to
                // "0011AABBCCDD", and joined as "00:11:AA:BB:CC:DD".
                tmac = Convert.ToUInt64(currentParams[4]);
                input = tmac.ToString("X2");
                if (input.Length < 12)
                {
                    var missing = 12 - input.Length;
                    var padding = "";
                    for (var index = 0; index < missing; index++)
                    {
                        padding += "0";
                    }

                    input = padding + input;
                }

                hexMac = string.Join(":", Enumerable.Range(0, 6).Select(j => input.Substring(j * 2, 2)));
                ether.Add("mac", hexMac);
                ether.Add("dhcp", currentParams[5]);
                ether.Add("usegateway", currentParams[6]);
                ether.Add("isup", currentParams[7]);
                InitEthForm(ether);
                // InitEthForm adds the row synchronously through Send, so the last row is the
                // interface just parsed.
                if (InterfacesData[InterfacesData.Count - 1].UseGateway)
                {
                    if (!gatewayInterfaces.ContainsKey(eth_alias))
                    {
                        gatewayInterfaces.Add(eth_alias, InterfacesData.Count - 1);
                    }

                    // The first interface found with the gateway enabled becomes the gateway owner
                    // that UseGatewayBox_onCheck enforces.
                    if (!GatewayIsChecked)
                    {
                        GatewayInterfaceName = eth_alias;
                        GatewayIsChecked = true;
                    }
                }

                if (BindingUserInterface.SelectedInterfaceIndex < 0)
                {
                    BindingUserInterface.SelectedInterfaceIndex = 0;
                }

                // The combos are rebuilt after every interface reply, so they always list the
                // interfaces received so far.
                AddInterfaceToFullList(eth_name, eth_alias);
                FilterInterfacesList();
                foreach (var unused in InterfacesData)
                {
                    // Records the alias-to-tag pair once, so allowed-IP rows can name this
                    // interface and be sent with its tag.
                    if (!InterfacesListToAddAllowedIP.ContainsKey(eth_alias))
                    {
                        InterfacesListToAddAllowedIP.Add(eth_alias, eth_name);
                    }
                }

                // Each accepted interface reply adds 10 to the load bar.
                BindingUserInterface.LoadBarValue += 10;
            }
            else if (currentParams[0].StartsWith("eth"))
            {
                accepted = true;
                logger.LogWrite(LogWriter.logLevel.Testing, "ERROR: get eth packet error.");
                logger.LogWrite(LogWriter.logLevel.Testing, ethData);
            }

            return accepted;
        }

        private void InitEthForm(Dictionary<string, string> ether)
        {
            uiContext.Send(_ =>
            {
                InterfacesData.Add(new InterfacesSettings
                {
                    Name = eth_alias,
                    TagName = eth_name,
                    IP_Primary = ether["ip"],
                    IP_Secondary = ether["ip_sec"],
                    MaskSubnet = ether["mask"],
                    IP_Gateway = ether["gateway"],
                    MAC_Address = ether["mac"],
                    UseDHCP = ether["dhcp"] == "1",
                    UseGateway = ether["usegateway"] == "1",
                    InterfaceIsOff = ether["ip"] == ether["ip_sec"] && ether["ip"] == "0.0.0.0",
                    TagGateway = eth_alias,
                    InterfaceOffVisibility = interfaceOffVisibility
                });
                // Reassigning the same collection lets the binding model raise its change notice
                // for EthFormData.
                BindingUserInterface.EthFormData = InterfacesData;
            }, null);
        }

        /// <summary>
        /// Parses "route_N;subnet;mask;gateway;status". Example: "route_2;…;0" adds a row numbered
        /// "2" with status "Ок". A "route_" reply with too few fields is logged and returns false.
        /// </summary>
        public bool PrepareRouteList(string routeData)
        {
            accepted = false;
            if (routeData.Length < 3)
            {
                return accepted;
            }

            currentParams = routeData.Split(';').ToList();
            if (currentParams[0].StartsWith("route_") && currentParams[0].Length >= "route_".Length + 1 &&
                currentParams.Count >= EthStateParameters.ROUTE_FIELDS_COUNT)
            {
                accepted = true;
                // Restarts the load bar at 30 when an earlier load had reached 90 or more.
                if (BindingUserInterface.LoadBarValue >= 90)
                {
                    BindingUserInterface.LoadBarValue = 30;
                }

                AddRouteToList(currentParams[0].Replace("route_", ""),
                    IPAddress.Parse(currentParams[1]).ToString(), currentParams[2],
                    IPAddress.Parse(currentParams[3]).ToString(), Convert.ToInt32(currentParams[4]));
            }
            else if (currentParams[0].StartsWith("route_"))
            {
                logger.LogWrite(LogWriter.logLevel.None, "ERROR: get route packet error.");
                logger.LogWrite(LogWriter.logLevel.Testing, routeData);
            }

            return accepted;
        }

        /// <summary>
        /// Reorders the first ten characters from "dd.mm.yyyy" to "yyyy-mm-dd" and keeps the rest
        /// (the time part) unchanged. The text must be at least ten characters long.
        /// </summary>
        private void SetIncomingTime(string dt)
        {
            var datePart = dt.Remove(10);
            currentDTParams = datePart.Split('.').ToList();
            dt = currentDTParams[2] + "-" + currentDTParams[1] + "-" + currentDTParams[0] + dt.Remove(0, 10);
            BindingUserInterface.DeviceDateTimeContent = dt;
        }

        /// <summary>
        /// Converts the device's IANA zone name to a Windows id, then scans the index maps to show
        /// the matching display name. With no match the previous content stays, and conversion
        /// errors are logged by the currenttz branch of PrepareForm.
        /// </summary>
        private void SetIncomingTimeZone(string dtz)
        {
            var windowsZone = TZConvert.IanaToWindows(dtz);
            for (var index = 0; index < TZConvert.allTimeZoneIdMap.Count; index++)
            {
                TZConvert.allTimeZoneIdMap.TryGetValue(index, out var zoneId);
                if (windowsZone == zoneId)
                {
                    TZConvert.allTimeZoneDisplayNameMap.TryGetValue(index, out var displayName);
                    BindingUserInterface.DeviceTimeZoneContent = displayName;
                }
            }
        }

        /// <summary>
        /// Expects "primary;secondary;state[;server[;sync]]". Empty names show as "Отсутствует" and
        /// state "1" means on. The optional flags are applied only when present, and at least three
        /// elements are required.
        /// </summary>
        private void SetIncomingNTP(string ntp)
        {
            // Clears the shared list the ntp branch just read. The rejoined text passed in is
            // independent of it.
            currentParams.Clear();
            currentNTPParams = ntp.Split(';').ToList();
            var primary = currentNTPParams[0];
            var secondary = currentNTPParams[1];
            var state = currentNTPParams[2];
            BindingUserInterface.CurrentPrimaryNtpText = primary == "" ? "Отсутствует" : primary;
            BindingUserInterface.CurrentSecondaryNtpText = secondary == "" ? "Отсутствует" : secondary;
            BindingUserInterface.StateNtpText = state == "1" ? "Включён" : "Выключен";
            if (currentNTPParams.Count > 3)
            {
                // The device copy is set before the bound checkbox. If the state-change handler
                // runs for this update, both values already match and no command is sent back.
                currentCPU.NTPserverState = currentNTPParams[3] == "1";
                BindingUserInterface.NTPserverStateIsChecked = currentCPU.NTPserverState;
            }

            if (currentNTPParams.Count > 4)
            {
                currentCPU.NTPserverSyncState = currentNTPParams[4] == "1";
                BindingUserInterface.NTPserverSyncStateIsChecked = currentCPU.NTPserverSyncState;
            }

            SetStateButtons();
        }

        /// <summary>
        /// Queues state before version. The apps_version branch relies on the "-100" defaults that
        /// the apps_state branch sets.
        /// </summary>
        public void GetAppsStateAndVersion()
        {
            sendCommand = "get apps_state;";
            pcapHandler.RequestEnqueue(currentCPU, sendCommand, OthersParameters.ANSWER_TIMEOUT);
            sendCommand = "get apps_version;";
            pcapHandler.RequestEnqueue(currentCPU, sendCommand, OthersParameters.ANSWER_TIMEOUT);
        }

        /// <summary>
        /// Tag holds the interface alias. The first checked box claims the gateway if none is
        /// owned. Checking another interface while one owns it unchecks the box and warns, so at
        /// most one interface is marked through the UI.
        /// </summary>
        private void UseGatewayBox_onCheck(object sender, EventArgs e)
        {
            if (!GatewayIsChecked)
            {
                GatewayIsChecked = true;
                GatewayInterfaceName = ((Control) sender).Tag.ToString();
            }

            if (((Control) sender).Tag.ToString() == GatewayInterfaceName)
            {
                CheckGateway(sender);
                return;
            }

            ((CheckBox) sender).IsChecked = false;
            MessageBox.Show("Шлюз уже настроен для другого интерфейса.", "Внимание!", MessageBoxButton.OK,
                MessageBoxImage.Hand);
        }

        /// <summary>
        /// Removes the interface from the gateway list. Ownership is released only if this
        /// interface held it, and the dictionary entry is then re-added only if the row still shows
        /// use-gateway.
        /// </summary>
        private void UseGatewayBox_UnCheck(object sender, EventArgs e)
        {
            gatewayInterfaces.Remove(((Control) sender).Tag?.ToString());
            if (((Control) sender).Tag?.ToString() == GatewayInterfaceName)
            {
                GatewayIsChecked = false;
                GatewayInterfaceName = string.Empty;
                CheckGateway(sender);
            }
        }

        /// <summary>
        /// Finds the row whose TagGateway equals the sender's Tag and records it in
        /// gatewayInterfaces when the row uses the gateway and is not listed yet.
        /// </summary>
        private void CheckGateway(object sender)
        {
            indexTagGateway = InterfacesData.IndexOf(
                InterfacesData.FirstOrDefault(z => z.TagGateway == ((Control) sender).Tag.ToString()));
            if (InterfacesData[indexTagGateway].UseGateway &&
                !gatewayInterfaces.ContainsKey(((Control) sender).Tag.ToString()))
            {
                gatewayInterfaces.Add(((Control) sender).Tag.ToString(), indexTagGateway);
            }
        }

        /// <summary>
        /// Adds one application row. Unknown state codes show as "Неизвестен" with colour 3. The
        /// overall and FPGA rows have a blank status and colour 3. Entries with state "-100" are
        /// only logged. The name must be a key in both dictionaries.
        /// </summary>
        private void AddAppStateViewItem(string appName)
        {
            uiContext.Send(_ =>
            {
                var stateCode = apps_state[appName];
                string state;
                int color;
                if (StaticNames.ApplicationState.Code.Keys.Contains(stateCode))
                {
                    state = StaticNames.ApplicationState.Code[stateCode].State;
                    color = StaticNames.ApplicationState.Code[stateCode].Color;
                }
                else
                {
                    state = "Неизвестен";
                    color = 3;
                }

                if (stateCode != "-100")
                {
                    if (appName != "Общая версия" && appName != "Версия ПЛИС" && appName != "Версия ПЛИС ext")
                    {
                        ApplicationData.Add(new ApplicationStatus
                            {AppName = appName, Status = state, Version = apps_versions[appName], StateColor = color});
                    }
                    else
                    {
                        ApplicationData.Add(new ApplicationStatus
                            {AppName = appName, Status = "", Version = apps_versions[appName], StateColor = 3});
                    }
                }
                else
                {
                    logger.LogWrite(LogWriter.logLevel.Debug,
                        appName + " " + apps_state[appName] + " has absent code.");
                }

                BindingUserInterface.AppStateData = ApplicationData;
            }, null);
        }

        /// <summary>
        /// Rebuilds the application table in a fixed order. ISaVM is included only for ISaGRAF
        /// devices.
        /// </summary>
        private void InitAppsListView()
        {
            uiContext.Send(_ =>
            {
                ApplicationData.Clear();
                BindingUserInterface.AppStateData = ApplicationData;
            }, null);
            AddAppStateViewItem("Общая версия");
            AddAppStateViewItem("Версия ПЛИС");
            AddAppStateViewItem("Версия ПЛИС ext");
            AddAppStateViewItem(envCPU);
            if (currentCPU.DeviceHasIsagraf())
            {
                AddAppStateViewItem("ISaVM");
            }

            AddAppStateViewItem("NanoBroker");
            AddAppStateViewItem("PLCDiag");
            AddAppStateViewItem("PLCIndicate");
            AddAppStateViewItem("PLCBusDriver");
            AddAppStateViewItem("PLCSerialMonitor");
            AddAppStateViewItem("PLCConfigServer");
            AddAppStateViewItem("PLCPowerlink_MN");
            AddAppStateViewItem("PLCPowerlink_CN");
        }

        /// <summary>
        /// Lists every display name in map order, so a combo index equals a map index, which
        /// SendCurrentTimeZone relies on. It preselects the PC's own zone by display name.
        /// ClearCachedData makes TimeZoneInfo.Local reflect the current system setting.
        /// </summary>
        private void InitComboBoxWithTimeZone()
        {
            try
            {
                CurrentTimeZone.Items.Clear();
                TimeZoneInfo.ClearCachedData();
                var local = TimeZoneInfo.Local;
                var count = TZConvert.allTimeZoneDisplayNameMap.Count;
                for (var index = 0; index < count; index++)
                {
                    TZConvert.allTimeZoneDisplayNameMap.TryGetValue(index, out var displayName);
                    CurrentTimeZone.Items.Add(displayName);
                    if (local.DisplayName == displayName)
                    {
                        CurrentTimeZone.SelectedIndex = index;
                    }
                }
            }
            catch (Exception ex)
            {
                logger.LogWrite(LogWriter.logLevel.None, "Can't get Time Zone information.");
                logger.LogWrite(LogWriter.logLevel.Testing, ex.ToString());
            }
        }

        private void InitDateTimeData()
        {
            GetCurrenNTP();
            GetCurrentDateTime();
            GetCurrentTimeZone();
            InitComboBoxWithTimeZone();
        }

        private void InitEncryptMenuItem()
        {
            if (SetEncryptControlAccess())
            {
                GetEncryptSettings();
            }
        }

        /// <summary>
        /// Empties all four interface combos before specials and interface data refill them.
        /// </summary>
        private void ClearInterfaceCombos()
        {
            uiContext.Send(_ =>
            {
                BindingUserInterface.InterfaceIP.Clear();
                BindingUserInterface.InterfaceDatalinkIP.Clear();
                BindingUserInterface.InterfaceUplinkIP.Clear();
                BindingUserInterface.InterfacePowerlinkIP.Clear();
            }, null);
        }

        /// <summary>
        /// Items are appended and not removed on refresh. FilterInterfacesList uses Find, which
        /// returns the first item with a matching alias, so duplicates do not change its result.
        /// </summary>
        public void AddInterfaceToFullList(string interfaceName, string interfaceAlias)
        {
            comboboxItem = new ComboboxItem {Text = interfaceAlias, Value = interfaceName};
            fullList.Add(comboboxItem);
        }

        /// <summary>
        /// Keeps the interfaces that are not switched off, in EthFormData order, then rebuilds the
        /// combos from them.
        /// </summary>
        public void FilterInterfacesList()
        {
            filteredList.Clear();
            foreach (var netInterface in BindingUserInterface.EthFormData)
            {
                if (!netInterface.InterfaceIsOff)
                {
                    filteredList.Add(fullList.Find(item => item.Text == netInterface.Name));
                }
            }

            RefreshCombos();
        }

        /// <summary>
        /// On 503/504 devices, Powerlink-capable ports go only into the Powerlink list. On other
        /// devices every port goes into the IP, Datalink and Uplink lists, and capable ports also
        /// go into the Powerlink list. The saved selections are then reapplied, and Uplink and
        /// Powerlink fall back to index 0 when nothing matched.
        /// </summary>
        public void RefreshCombos()
        {
            selectedValueIP = BindingUserInterface.SelectedValueIP;
            selectedValueDatalinkIP = BindingUserInterface.SelectedValueDatalinkIP;
            selectedValueUplinkIP = BindingUserInterface.SelectedValueUplinkIP;
            selectedValuePowerlinkIP = BindingUserInterface.SelectedValuePowerlinkIP;
            uiContext.Send(_ =>
            {
                BindingUserInterface.ClearCombosItemsSources();
                foreach (var item in filteredList)
                {
                    // InterfaceIP and InterfaceDatalinkIP get the same items in the same order, so
                    // an index into one points to the same interface in the other.
                    if ((!currentCPU.isDeviceCPU503() && !currentCPU.isDeviceCPU504()) ||
                        !currentCPU.isEthAcceptsPowerlink(item.Value))
                    {
                        BindingUserInterface.InterfaceIP.Add(item);
                        BindingUserInterface.InterfaceDatalinkIP.Add(item);
                        BindingUserInterface.InterfaceUplinkIP.Add(item);
                    }

                    if (currentCPU.isEthAcceptsPowerlink(item.Value))
                    {
                        BindingUserInterface.InterfacePowerlinkIP.Add(item);
                    }
                }

                BindingUserInterface.SelectedValueIP = selectedValueIP;
                BindingUserInterface.SelectedValueDatalinkIP = selectedValueDatalinkIP;
                BindingUserInterface.SelectedValueUplinkIP = selectedValueUplinkIP;
                BindingUserInterface.SelectedValuePowerlinkIP = selectedValuePowerlinkIP;
                if (BindingUserInterface.SelectedIndexUplinkIP < 0)
                {
                    BindingUserInterface.SelectedIndexUplinkIP = 0;
                }

                if (BindingUserInterface.SelectedIndexPowerlinkIP < 0)
                {
                    BindingUserInterface.SelectedIndexPowerlinkIP = 0;
                }
            }, null);
        }

        private void GetEthernetFromDevice()
        {
            sendCommand = "get eth_count;";
            pcapHandler.RequestEnqueue(currentCPU, sendCommand, OthersParameters.ANSWER_TIMEOUT);
        }

        private void GetRoutesFromDevice()
        {
            sendCommand = "get route_count;";
            pcapHandler.RequestEnqueue(currentCPU, sendCommand, OthersParameters.ANSWER_TIMEOUT);
        }

        private void ClearRoutesOnDevice()
        {
            sendCommand = "clear route;";
            pcapHandler.RequestEnqueue(currentCPU, sendCommand, OthersParameters.ANSWER_TIMEOUT);
        }

        private void ClearAllowedIps()
        {
            sendCommand = "clear allowed_ip";
            pcapHandler.RequestEnqueue(currentCPU, sendCommand, OthersParameters.ANSWER_TIMEOUT);
        }

        /// <summary>
        /// Only 503/504 devices report extensions. Their Powerlink port names are reset before the
        /// exts reply sets the product codes again.
        /// </summary>
        private void GetExtsFromDevice()
        {
            if (currentCPU.isDeviceCPU503() || currentCPU.isDeviceCPU504())
            {
                currentCPU.clearCPUPowerlinkEthNames(currentCPU.ProductCode);
                sendCommand = "get exts;";
                pcapHandler.RequestEnqueue(currentCPU, sendCommand, OthersParameters.ANSWER_TIMEOUT);
            }
        }

        /// <summary>
        /// Reply layout "specials;ip;datalink;uplink;powerlink". Powerlink needs device support and
        /// at least 5 fields. The other three need an ISaGRAF or Codesys runtime and at least 4
        /// fields. Without a runtime, Uplink and Powerlink are disabled.
        /// </summary>
        private void ProcessSpecialsInfo(List<string> specials)
        {
            if (currentCPU.DeviceSupportsPowerlink() && specials.Count >= 5)
            {
                BindingUserInterface.EnablePowerlinkIP = true;
                BindingUserInterface.SelectedValuePowerlinkIP = specials[4];
                if (BindingUserInterface.SelectedIndexPowerlinkIP < 0)
                {
                    BindingUserInterface.SelectedIndexPowerlinkIP = 0;
                }
            }

            if (currentCPU.DeviceHasIsagraf() || currentCPU.DeviceHasCodesys())
            {
                if (specials.Count >= 4)
                {
                    BindingUserInterface.EnableIP = true;
                    BindingUserInterface.SelectedValueIP = specials[1];
                    BindingUserInterface.EnableDatalinkIP = true;
                    BindingUserInterface.SelectedValueDatalinkIP = specials[2];
                    BindingUserInterface.EnableUplinkIP = true;
                    BindingUserInterface.SelectedValueUplinkIP = specials[3];
                    if (BindingUserInterface.SelectedIndexUplinkIP == -1)
                    {
                        BindingUserInterface.SelectedIndexUplinkIP = 0;
                    }
                }
            }
            else
            {
                BindingUserInterface.EnableUplinkIP = false;
                BindingUserInterface.EnablePowerlinkIP = false;
                BindingUserInterface.SelectedIndexUplinkIP = 0;
            }
        }

        private void GetCurrentDateTime()
        {
            sendCommand = "get currentdt;";
            pcapHandler.RequestEnqueue(currentCPU, sendCommand, OthersParameters.ANSWER_TIMEOUT);
        }

        private void GetCurrentTimeZone()
        {
            sendCommand = "get currenttz;";
            pcapHandler.RequestEnqueue(currentCPU, sendCommand, OthersParameters.ANSWER_TIMEOUT);
        }

        private void GetCurrenNTP()
        {
            sendCommand = "get ntp;";
            pcapHandler.RequestEnqueue(currentCPU, sendCommand, OthersParameters.ANSWER_TIMEOUT);
        }

        private void SendCurrentDateTime(string currentDT)
        {
            sendCommand = "set currentdt " + currentDT + ";";
            pcapHandler.RequestEnqueue(currentCPU, sendCommand, OthersParameters.ANSWER_TIMEOUT);
        }

        /// <summary>
        /// The parameter is not used. The combo index is mapped to a Windows zone id, then to an
        /// IANA name for the world territory "001". For example "Russian Standard Time" is sent as
        /// set currenttz "Europe/Moscow".
        /// </summary>
        private void SendCurrentTimeZone(string currentTZ)
        {
            try
            {
                var selectedIndex = CurrentTimeZone.SelectedIndex;
                TZConvert.allTimeZoneIdMap.TryGetValue(selectedIndex, out var zoneId);
                var ianaZone = TZConvert.WindowsToIana(zoneId, "001");
                sendCommand = "set currenttz \"" + ianaZone + "\";";
                pcapHandler.RequestEnqueue(currentCPU, sendCommand, OthersParameters.ANSWER_TIMEOUT);
            }
            catch (Exception ex)
            {
                logger.LogWrite(LogWriter.logLevel.None, "Convert zone exception occured.");
                logger.LogWrite(LogWriter.logLevel.Testing, ex.ToString());
            }
        }

        /// <summary>
        /// Example: primary "pool.ntp.org" with an empty secondary is sent as "set ntp
        /// pool.ntp.org;;".
        /// </summary>
        private void SendCurrentNTP()
        {
            sendCommand = "set ntp " + BindingUserInterface.CurrentPrimaryNtpText + ";" +
                          BindingUserInterface.CurrentSecondaryNtpText + ";";
            pcapHandler.RequestEnqueue(currentCPU, sendCommand, OthersParameters.ANSWER_TIMEOUT);
        }

        private void SendNTPStart()
        {
            sendCommand = "start ntp;";
            pcapHandler.RequestEnqueue(currentCPU, sendCommand, OthersParameters.ANSWER_TIMEOUT);
        }

        private void SendNTPRestart()
        {
            sendCommand = "restart ntp;";
            pcapHandler.RequestEnqueue(currentCPU, sendCommand, OthersParameters.ANSWER_TIMEOUT);
        }

        private void SendNTPStop()
        {
            sendCommand = "stop ntp;";
            pcapHandler.RequestEnqueue(currentCPU, sendCommand, OthersParameters.ANSWER_TIMEOUT);
        }

        private void SendNTPserverStateChange()
        {
            if (BindingUserInterface.NTPserverStateIsChecked)
            {
                sendCommand = "start ntpserver;";
            }
            else
            {
                sendCommand = "stop ntpserver;";
            }

            pcapHandler.RequestEnqueue(currentCPU, sendCommand, OthersParameters.ANSWER_TIMEOUT);
        }

        private void SendNTPserverSyncStateChange()
        {
            if (BindingUserInterface.NTPserverSyncStateIsChecked)
            {
                sendCommand = "start ntp_cpusync;";
            }
            else
            {
                sendCommand = "stop ntp_cpusync;";
            }

            pcapHandler.RequestEnqueue(currentCPU, sendCommand, OthersParameters.ANSWER_TIMEOUT);
        }

        private void SendStopPLC()
        {
            sendCommand = "stop plc_serialmonitor;";
            pcapHandler.RequestEnqueue(currentCPU, sendCommand, OthersParameters.ANSWER_TIMEOUT);
        }

        private void SendStartPLC()
        {
            sendCommand = "start plc_serialmonitor;";
            pcapHandler.RequestEnqueue(currentCPU, sendCommand, OthersParameters.ANSWER_TIMEOUT);
        }

        private void WebserverStartButton_Click(object sender, RoutedEventArgs e)
        {
            sendCommand = "start webserver;";
            pcapHandler.RequestEnqueue(currentCPU, sendCommand, OthersParameters.ANSWER_TIMEOUT);
        }

        private void WebserverStopButton_Click(object sender, RoutedEventArgs e)
        {
            sendCommand = "stop webserver;";
            pcapHandler.RequestEnqueue(currentCPU, sendCommand, OthersParameters.ANSWER_TIMEOUT);
        }

        /// <summary>
        /// queueIsReady is lowered before queuing. ShowWaitForm counts the queue, raises the flag
        /// again and blocks in a modal wait form. The state is re-read after the form closes.
        /// </summary>
        private void PlcStartButton_Click(object sender, RoutedEventArgs e)
        {
            Cursor = Cursors.Wait;
            pcapHandler.queueIsReady = false;
            SendStartPLC();
            ShowWaitForm();
            GetAppsStateAndVersion();
            Cursor = Cursors.Arrow;
        }

        private void PlcStopButton_Click(object sender, RoutedEventArgs e)
        {
            var message = "Все процессы PLCSerialMonitor будут приостановлены.\nЖелаете продолжить?";
            var caption = "ВНИМАНИЕ!";
            if (MessageBox.Show(message, caption, MessageBoxButton.YesNo, MessageBoxImage.Exclamation) ==
                MessageBoxResult.Yes)
            {
                Cursor = Cursors.Wait;
                pcapHandler.queueIsReady = false;
                sendCommand = "stop plc_serialmonitor;";
                pcapHandler.RequestEnqueue(currentCPU, sendCommand, OthersParameters.ANSWER_TIMEOUT);
                ShowWaitForm();
                GetAppsStateAndVersion();
                Cursor = Cursors.Arrow;
            }
        }

        private void PlcRestartButton_Click(object sender, RoutedEventArgs e)
        {
            var message = "Все процессы PLCSerialMonitor будут перезапущены.\nЖелаете продолжить?";
            var caption = "ВНИМАНИЕ!";
            if (MessageBox.Show(message, caption, MessageBoxButton.YesNo, MessageBoxImage.Exclamation) ==
                MessageBoxResult.Yes)
            {
                Cursor = Cursors.Wait;
                pcapHandler.queueIsReady = false;
                sendCommand = "restart plc_serialmonitor;";
                pcapHandler.RequestEnqueue(currentCPU, sendCommand, OthersParameters.ANSWER_TIMEOUT);
                ShowWaitForm();
                GetAppsStateAndVersion();
                Cursor = Cursors.Arrow;
            }
        }

        /// <summary>
        /// The step size is 100 divided by the number of queued requests: 4 requests give 25 per
        /// step, 3 give 33. ShowDialog blocks until the form closes, and waitFormIsRunning is true
        /// only during that time.
        /// </summary>
        private void ShowWaitForm()
        {
            waitFormIsRunning = true;
            currentQueueCnt = pcapHandler.CountQueue();
            waitForm = new WaitingForm
            {
                max_count = currentQueueCnt,
                increment = 100 / currentQueueCnt,
                Owner = this
            };
            pcapHandler.queueIsReady = true;
            waitForm.ShowDialog();
            waitFormIsRunning = false;
        }

        /// <summary>
        /// Copy puts the selected cells on the clipboard. The GetData result is discarded.
        /// </summary>
        private void AppStateCopyButton_Click(object sender, RoutedEventArgs e)
        {
            AppStateList.SelectAllCells();
            ApplicationCommands.Copy.Execute(null, AppStateList);
            System.Windows.Clipboard.GetData(System.Windows.DataFormats.Text);
            AppStateList.UnselectAllCells();
        }

        /// <summary>
        /// An ArgumentException leads to one more full refresh. Other exceptions are logged.
        /// </summary>
        private void RefreshButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                UpdateAllData();
            }
            catch (ArgumentException)
            {
                UpdateAllData();
            }
            catch (Exception ex)
            {
                logger.LogWrite(LogWriter.logLevel.None, "Refresh exception occured.");
                logger.LogWrite(LogWriter.logLevel.Testing, ex.ToString());
            }
        }

        /// <summary>
        /// Clears interface and allowed-IP rows and requests everything again. Routes are cleared
        /// when the route_count reply arrives, and specials and allowed IPs are requested again by
        /// the eth_count and apps_version replies.
        /// </summary>
        public void UpdateAllData()
        {
            uiContext.Send(_ =>
            {
                InterfacesData.Clear();
                BindingUserInterface.EthFormData = InterfacesData;
                BindingUserInterface.DataGridAllowedIP.Clear();
            }, null);
            StartRefreshData();
            GetEthernetFromDevice();
            GetRoutesFromDevice();
            GetExtsFromDevice();
            GetCurrenNTP();
            GetCurrentDateTime();
            GetCurrentTimeZone();
            CurrentPCDateTime();
            GetAppsStateAndVersion();
            InitEncryptMenuItem();
            GetRsyslogData();
        }

        private void StartRefreshData()
        {
            BindingUserInterface.EnableRefreshButton = false;
            BindingUserInterface.LoadBarValue = 0;
            BindingUserInterface.EnableNTP = false;
            BindingUserInterface.DisableNTP = false;
        }

        /// <summary>
        /// Checks interface choice, addresses, single gateway and allowed IPs, then asks for
        /// confirmation. It then queues in order: stop serial monitor, interfaces, routes, allowed
        /// IPs (when supported), specials, apply netconfig, start serial monitor. After the wait
        /// form it closes with DialogResult true, which WPF accepts only for a window shown with
        /// ShowDialog.
        /// </summary>
        private async void NetworkSaveButton_Click(object sender, RoutedEventArgs e)
        {
            if (failoverSupports)
            {
                if (BindingUserInterface.SelectedIndexIP == -1 || BindingUserInterface.SelectedIndexDatalinkIP == -1)
                {
                    MessageBox.Show("Следует выбрать интерфейсы IP и Datalink IP!", "Ошибка выбора интерфейсов",
                        MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    return;
                }
            }

            if (!CheckAllEthernetAddresses())
            {
                return;
            }

            if (gatewayInterfaces.Count > 1)
            {
                MessageBox.Show("Нельзя использовать больше одного шлюза!", "Ошибка выбора шлюза",
                    MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }

            if (BindingUserInterface.ChangeAllowedIpStatusTbContent == "Включён" && !CheckAllowedIps())
            {
                return;
            }

            var message = "Для применения настроек устройство будет перезапущено.\nЖелаете продолжить?";
            var caption = "ВНИМАНИЕ!";
            if (MessageBox.Show(message, caption, MessageBoxButton.YesNo, MessageBoxImage.Exclamation) ==
                MessageBoxResult.Yes)
            {
                Cursor = Cursors.Wait;
                pcapHandler.queueIsReady = false;
                SendStopPLC();
                SendEthToDevice();
                SendRoutesToDevice();
                if (allowedIpSupport)
                {
                    SendAllowedIpsToDevice();
                }

                SendSpecialsToDevice();
                SendApplyNetconfig();
                SendStartPLC();
                ShowWaitForm();
                counter = 0;
                Cursor = Cursors.Arrow;
                DialogResult = true;
                Close();
            }
        }

        /// <summary>
        /// Copies addresses received from the ACP side into the interface rows selected in the IP
        /// and Datalink combos. With failover, the IP row's primary is overwritten by PrimaryIP,
        /// and the Datalink row is marked off when both of its addresses are 0.0.0.0.
        /// </summary>
        public void ReceiveFailoverDataFromACP(object sender, FailoverDataEventArgs e)
        {
            try
            {
                if (BindingUserInterface.SelectedIndexIP == -1)
                {
                    MessageBox.Show("Следует выбрать интерфейс IP !", "Ошибка выбора интерфейсов",
                        MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    return;
                }

                if (failoverSupports && BindingUserInterface.SelectedIndexDatalinkIP == -1)
                {
                    MessageBox.Show("Следует выбрать интерфейс Datalink IP!", "Ошибка выбора интерфейсов",
                        MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    return;
                }

                // The combo value is the device tag. First throws if no row has that tag, and the
                // exception is logged below.
                var ip_eth = (IPInterfaceCombo.SelectedItem as ComboboxItem).Value;
                controlFromDataACP = BindingUserInterface.EthFormData.First(x => x.TagName == ip_eth);
                controlFromDataACP.IP_Primary = e.IP;
                if (failoverSupports)
                {
                    controlFromDataACP.IP_Primary = e.PrimaryIP;
                    controlFromDataACP.IP_Secondary = e.SecondaryIP;
                    ip_eth = (DatalinkIPInterfaceCombo.SelectedItem as ComboboxItem).Value;
                    controlFromDataACP = BindingUserInterface.EthFormData.First(x => x.TagName == ip_eth);
                    controlFromDataACP.IP_Primary = e.PrimaryDataIP;
                    controlFromDataACP.IP_Secondary = e.SecondaryDataIP;
                    controlFromDataACP.InterfaceIsOff = e.PrimaryDataIP == e.SecondaryDataIP && e.PrimaryDataIP == "0.0.0.0";
                }
            }
            catch (Exception ex)
            {
                logger.LogWrite(LogWriter.logLevel.None, "Receive network settings exception occured.");
                logger.LogWrite(LogWriter.logLevel.Testing, ex.ToString());
            }
        }

        /// <summary>
        /// Mirror of ReceiveFailoverDataFromACP: after the same selection and address checks, it
        /// sends the IP row's addresses and, with failover, the Datalink row's addresses to the
        /// mediator.
        /// </summary>
        public void NetworkSettingsToACPButton_Click(object sender, EventArgs e)
        {
            try
            {
                if (BindingUserInterface.SelectedIndexIP == -1)
                {
                    MessageBox.Show("Следует выбрать интерфейс IP !", "Ошибка выбора интерфейсов",
                        MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    return;
                }

                if (failoverSupports && BindingUserInterface.SelectedIndexDatalinkIP == -1)
                {
                    MessageBox.Show("Следует выбрать интерфейс Datalink IP!", "Ошибка выбора интерфейсов",
                        MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    return;
                }

                if (!CheckAllEthernetAddresses())
                {
                    return;
                }

                var args = new FailoverDataEventArgs();
                var ip_eth = (IPInterfaceCombo.SelectedItem as ComboboxItem).Value;
                controlFromDataACP = BindingUserInterface.EthFormData.First(x => x.TagName == ip_eth);
                args.IP = controlFromDataACP.IP_Primary;
                if (failoverSupports)
                {
                    args.FailoverSupport = true;
                    args.PrimaryIP = controlFromDataACP.IP_Primary;
                    args.SecondaryIP = controlFromDataACP.IP_Secondary;
                    ip_eth = (DatalinkIPInterfaceCombo.SelectedItem as ComboboxItem).Value;
                    controlFromDataACP = BindingUserInterface.EthFormData.First(x => x.TagName == ip_eth);
                    args.PrimaryDataIP = controlFromDataACP.IP_Primary;
                    args.SecondaryDataIP = controlFromDataACP.IP_Secondary;
                }
                else
                {
                    args.FailoverSupport = false;
                }

                mediator.SendDataToACP(args);
            }
            catch (Exception ex)
            {
                logger.LogWrite(LogWriter.logLevel.None, "Send network Settings To ACP exception occured.");
                logger.LogWrite(LogWriter.logLevel.Testing, ex.ToString());
            }
        }

        private void GetDeviceTimeButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                GetCurrentDateTime();
                GetCurrentTimeZone();
            }
            catch (Exception ex)
            {
                logger.LogWrite(LogWriter.logLevel.None, "Get device Time information exception occured.");
                logger.LogWrite(LogWriter.logLevel.Testing, ex.ToString());
            }
        }

        /// <summary>
        /// Shows the current time in the chosen zone. For the PC's own zone it shows DateTime.Now
        /// directly; for other zones it converts UtcNow with the system zone found by id.
        /// </summary>
        private void CurrentTimeZone_SelectedIndexChanged(object sender, RoutedEventArgs e)
        {
            var selectedZone = CurrentTimeZone.SelectedItem.ToString();
            try
            {
                TimeZoneInfo.ClearCachedData();
                var local = TimeZoneInfo.Local;
                var now = DateTime.Now;
                var utcNow = DateTime.UtcNow;
                for (var index = 0; index < TZConvert.allDisplayNameIndexMap.Count; index++)
                {
                    TZConvert.allTimeZoneDisplayNameMap.TryGetValue(index, out var displayName);
                    if (selectedZone == displayName)
                    {
                        TZConvert.allTimeZoneIdMap.TryGetValue(index, out var zoneId);
                        var zone = TimeZoneInfo.FindSystemTimeZoneById(zoneId);
                        var zoneTime = TimeZoneInfo.ConvertTimeFromUtc(utcNow, zone);
                        BindingUserInterface.CurrentTimeValue = local.DisplayName == displayName ? now : zoneTime;
                    }
                }
            }
            catch (Exception ex)
            {
                logger.LogWrite(LogWriter.logLevel.None, "Current Time Zone selection exception occured.");
                logger.LogWrite(LogWriter.logLevel.Testing, ex.ToString());
            }
        }

        private void GetCurrentTimeButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                CurrentPCDateTime();
            }
            catch (Exception ex)
            {
                logger.LogWrite(LogWriter.logLevel.None, "Get current Time exception occured.");
                logger.LogWrite(LogWriter.logLevel.Testing, ex.ToString());
            }
        }

        /// <summary>
        /// Zone is sent before time, and both are read back so the displayed device values reflect
        /// what was applied.
        /// </summary>
        private void SaveTimeButton_Click(object sender, RoutedEventArgs e)
        {
            SendCurrentTimeZone(CurrentTimeZone.ToString());
            SendCurrentDateTime(CurrentTime.Text);
            GetCurrentDateTime();
            GetCurrentTimeZone();
        }

        /// <summary>
        /// Resets the time picker to the PC's local time through a data binding on "Value", and
        /// selects the PC's zone in the combo by display name.
        /// </summary>
        private void CurrentPCDateTime()
        {
            TimeZoneInfo.ClearCachedData();
            var local = TimeZoneInfo.Local;
            var now = DateTime.Now;
            for (var index = 0; index < TZConvert.allTimeZoneDisplayNameMap.Count; index++)
            {
                TZConvert.allTimeZoneDisplayNameMap.TryGetValue(index, out var displayName);
                BindingUserInterface.CurrentTimeValue = now;
                CurrentTime.DataBindings.Clear();
                CurrentTime.DataBindings.Add("Value", BindingUserInterface, "CurrentTimeValue");
                if (local.DisplayName == displayName)
                {
                    CurrentTimeZone.SelectedIndex = index;
                }
            }
        }

        private void CurrentNTP_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (BindingUserInterface.CurrentPrimaryNtpText.Contains(" "))
            {
                MessageBox.Show("Нельзя использовать пробел в адресе сервера");
            }
        }

        private void CurrentSecondNTP_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (BindingUserInterface.CurrentSecondaryNtpText.Contains(" "))
            {
                MessageBox.Show("Нельзя использовать пробел в адресе сервера");
            }
        }

        private void CurrentNtpButton_Click(object sender, RoutedEventArgs e)
        {
            GetCurrenNTP();
        }

        /// <summary>
        /// Removes the "Отсутствует" placeholder when the field is clicked so a server name can be
        /// typed.
        /// </summary>
        private void CurrentSecondNTP_Click(object sender, RoutedEventArgs e)
        {
            if (BindingUserInterface.CurrentSecondaryNtpText == "Отсутствует")
            {
                BindingUserInterface.CurrentSecondaryNtpText = null;
            }
        }

        /// <summary>
        /// Refuses names with spaces and turns placeholders into empty strings before sending. The
        /// values are then read back.
        /// </summary>
        private void ChangeNTPButton_Click(object sender, RoutedEventArgs e)
        {
            if ((BindingUserInterface.CurrentPrimaryNtpText + BindingUserInterface.CurrentSecondaryNtpText)
                .Contains(" "))
            {
                MessageBox.Show("Нельзя использовать пробел в адресе сервера");
                return;
            }

            if (BindingUserInterface.CurrentSecondaryNtpText == "Отсутствует")
            {
                BindingUserInterface.CurrentSecondaryNtpText = "";
            }

            if (BindingUserInterface.CurrentPrimaryNtpText == "Отсутствует")
            {
                BindingUserInterface.CurrentPrimaryNtpText = "";
            }

            SendCurrentNTP();
            GetCurrenNTP();
        }

        private void StartNTPButton_Click(object sender, RoutedEventArgs e)
        {
            SendNTPStart();
            GetCurrenNTP();
        }

        private void StopNTPButton_Click(object sender, RoutedEventArgs e)
        {
            SendNTPStop();
            GetCurrenNTP();
        }

        private void RestartNTPButton_Click(object sender, RoutedEventArgs e)
        {
            SendNTPRestart();
            GetCurrenNTP();
        }

        /// <summary>
        /// A command is sent only when the checkbox differs from the state last reported by the
        /// device.
        /// </summary>
        private void NTPserverStateChange(object sender, RoutedEventArgs e)
        {
            if (currentCPU.NTPserverState != BindingUserInterface.NTPserverStateIsChecked)
            {
                SendNTPserverStateChange();
                GetCurrenNTP();
            }
        }

        private void NTPserverSyncStateChange(object sender, RoutedEventArgs e)
        {
            if (currentCPU.NTPserverSyncState != BindingUserInterface.NTPserverSyncStateIsChecked)
            {
                SendNTPserverSyncStateChange();
                GetCurrenNTP();
            }
        }

        private void GetSpecialsFromDevice()
        {
            sendCommand = "get specials;";
            pcapHandler.RequestEnqueue(currentCPU, sendCommand, OthersParameters.ANSWER_TIMEOUT);
        }

        private void SendEthToDevice()
        {
            foreach (var data in BindingUserInterface.EthFormData)
            {
                // Если интерфейс выключен – ставим в сети ноль.
                if (data.InterfaceIsOff)
                {
                    data.IP_Primary = "0.0.0.0";
                    data.IP_Secondary = "0.0.0.0";
                }

                sendCommand = "set " + data.TagName + " ";
                sendCommand += functions.convetIptoULongAsString(data.IP_Primary) + ";"
                               + functions.convetIptoULongAsString(data.MaskSubnet) + ";"
                               + functions.convetIptoULongAsString(data.IP_Gateway) + ";"
                               + functions.convetIptoULongAsString(Convert.ToInt32(data.UseDHCP).ToString()) + ";"
                               + functions.convetIptoULongAsString(Convert.ToInt32(data.UseGateway).ToString()) + ";"
                               + functions.convetIptoULongAsString(data.IP_Secondary);

                pcapHandler.RequestEnqueue(currentCPU, sendCommand, OthersParameters.ANSWER_TIMEOUT);
            }
        }

        private bool CheckAllEthernetAddresses()
        {
            try
            {
                powerlinkEth = "----------";

                if (BindingUserInterface.EnablePowerlinkIP)
                {
                    // "----------" matches no tag, so without Powerlink every active interface is
                    // checked.
                    powerlinkEth = (PowerlinkIPInterfaceCombo.SelectedItem as ComboboxItem).Value;
                }


                ip_alias = "";
                ip_sec_alias = "";
                ip_gateway_alias = "";
                ip_ = 0;
                ip_sec_ = 0;
                mask_ = 0;
                var resPr = new List<LocalAddress>();
                var resSe = new List<LocalAddress>();
                foreach (InterfacesSettings data in BindingUserInterface.EthFormData)
                {
                    // Если интерфейс выключен - то ничего проверять не надо. 
                    if (!data.InterfaceIsOff)
                    {
                        if (data.TagName != powerlinkEth)
                        {
                            if (failoverSupports)
                            {
                                ip_sec_alias = data.IP_Secondary;
                                if (!functions.isIpAcceptible(data.IP_Secondary, out ip_sec_))
                                {
                                    MessageBox.Show("Недопустимый IP-адрес (SE) интерфейса \"" + data.Name + "\": \""
                                                    + data.IP_Secondary + "\"",
                                        "Внимание!", MessageBoxButton.OK, MessageBoxImage.Hand);
                                    return false;
                                }
                            }
                            else
                            {
                                ip_sec_ = 0;
                            }

                            ip_alias = data.IP_Primary;
                            if (!functions.isIpAcceptible(data.IP_Primary, out ip_))
                            {
                                MessageBox.Show("Недопустимый IP-адрес (PR) интерфейса \"" + data.Name + "\": \""
                                                + data.IP_Primary + "\"",
                                    "Внимание!", MessageBoxButton.OK, MessageBoxImage.Hand);
                                return false;
                            }

                            if (data.UseGateway)
                            {
                                ip_gateway_alias = data.IP_Gateway;
                                if (!functions.isIpAcceptible(data.IP_Gateway, out gateway_))
                                {
                                    MessageBox.Show("Недопустимый шлюз интерфейса \"" + data.Name + "\": \""
                                                    + data.IP_Gateway + "\"",
                                        "Внимание!", MessageBoxButton.OK, MessageBoxImage.Hand);
                                    return false;
                                }
                            }

                            if (!functions.isIpMaskAcceptible(data.MaskSubnet, out mask_))
                            {
                                MessageBox.Show("Недопустимая маска подсети интерфейса \"" + data.Name + "\": \""
                                                + data.MaskSubnet + "\"",
                                    "Внимание!", MessageBoxButton.OK, MessageBoxImage.Hand);
                                return false;
                            }
                        }

                        // The Powerlink port skips the checks above, so ip_alias stays empty and
                        // the port is left out of both subnet lists.
                        if (ip_alias != "" && (!failoverSupports || ip_sec_alias != "") && mask_ != 0)
                        {
                            if (failoverSupports && !data.InterfaceIsOff && ip_ == ip_sec_)
                            {
                                MessageBox.Show("Не допускается совпадение IP-адресов (PR) и (SE) интерфейса " + ip_alias,
                                    "Внимание!",
                                    MessageBoxButton.OK, MessageBoxImage.Hand);
                                return false;
                            }

                            // Stores address AND mask, so interfaces in one network get equal keys
                            // for the grouping below.
                            resPr.Add(new LocalAddress
                            {
                                Ip = ip_alias, Ip_uint = ip_ & mask_,
                                Alias = data.Name
                            });
                            resSe.Add(new LocalAddress
                            {
                                Ip = ip_sec_alias, Ip_uint = ip_sec_ & mask_,
                                Alias = data.Name
                            });

                            ip_alias = "";
                            ip_sec_alias = "";
                            ip_gateway_alias = "";
                            ip_ = 0;
                            ip_sec_ = 0;
                            mask_ = 0;


                        }
                    }
                }

                // Only the first group with more than one member is reported in the message.
                var sameSubnet = resPr.GroupBy(xx => xx.Ip_uint).FirstOrDefault(xx => xx.Count() > 1) != null;
                if (sameSubnet)
                {
                    var message = "";
                    foreach (var item in resPr.GroupBy(xx => xx.Ip_uint).FirstOrDefault(xx => xx.Count() > 1))
                    {
                        message += System.Environment.NewLine + " " + item.Ip + " : " + item.Alias;
                    }

                    MessageBox.Show("Следующие PR-интерфейсы находятся в одной подсети:" + message, "Внимание!",
                        MessageBoxButton.OK,
                        MessageBoxImage.Exclamation);
                    return false;
                }

                if (failoverSupports)
                {
                    sameSubnet = resSe.GroupBy(xx => xx.Ip_uint).FirstOrDefault(xx => xx.Count() > 1) != null;
                    if (sameSubnet)
                    {
                        var message = "";
                        foreach (var item in resSe.GroupBy(xx => xx.Ip_uint).FirstOrDefault(xx => xx.Count() > 1))
                        {
                            message += System.Environment.NewLine + " " + item.Ip + " : " + item.Alias;
                        }

                        MessageBox.Show("Следующие SE-интерфейсы находятся в одной подсети:" + message, "Внимание!",
                            MessageBoxButton.OK,
                            MessageBoxImage.Exclamation);
                        return false;
                    }
                }
            }
            catch (Exception ex)
            {
                logger.LogWrite(LogWriter.logLevel.None, "Check all ethernet addresses exception occured.");
                logger.LogWrite(LogWriter.logLevel.Testing, ex.ToString());
                return false;
            }

            return true;
        }

        /// <summary>
        /// When RoutesList.Tag holds false the table is not sent. This class sets
        /// BindingUserInterface.Tag to false on load and true on each route or allowed-IP edit.
        /// Otherwise the device list is cleared and rows are sent renumbered from 1 in grid order,
        /// with subnet and gateway converted and the mask sent as typed.
        /// </summary>
        private void SendRoutesToDevice()
        {
            object tag = RoutesList.Tag;
            if (tag is bool && !(bool) tag)
            {
                return;
            }

            try
            {
                ClearRoutesOnDevice();
                var index = 1;
                foreach (var data in BindingUserInterface.DataGridRoute)
                {
                    sendCommand = "set route_" + index.ToString() + " ";
                    sendCommand += functions.convetIptoULongAsString(data.Subnet) + ";" + data.Mask + ";" +
                                   functions.convetIptoULongAsString(data.Gateway);

                    pcapHandler.RequestEnqueue(currentCPU, sendCommand, OthersParameters.ANSWER_TIMEOUT);

                    ++index;
                }
            }
            catch (Exception e)
            {
                logger.LogWrite(LogWriter.logLevel.None, "Send routes exception occured.");
                logger.LogWrite(LogWriter.logLevel.Testing, e.ToString());
            }
        }

        /// <summary>
        /// Builds "set specials ip;datalink;uplink;powerlink", using "eth_" for any role that is
        /// disabled. Example: "set specials eth_1;eth_2;eth_;eth_". On a 545 the Powerlink value is
        /// the second item of its combo rather than the selection.
        /// </summary>
        private void SendSpecialsToDevice()
        {
            sendCommand = "set specials ";

            if (BindingUserInterface.EnableIP)
            {
                sendCommand += (IPInterfaceCombo.SelectedItem as ComboboxItem).Value;
            }
            else
            {
                sendCommand += "eth_";
            }

            sendCommand += ";";

            if (BindingUserInterface.EnableDatalinkIP)
            {
                sendCommand += (DatalinkIPInterfaceCombo.SelectedItem as ComboboxItem).Value;
            }
            else
            {
                sendCommand += "eth_";
            }

            sendCommand += ";";

            if (BindingUserInterface.EnableUplinkIP)
            {
                sendCommand += (UplinkIPInterfaceCombo.SelectedItem as ComboboxItem).Value;
            }
            else
            {
                sendCommand += "eth_";
            }

            sendCommand += ";";

            if (currentCPU.isDeviceCPU545())
            {
                sendCommand += (PowerlinkIPInterfaceCombo.Items[1] as ComboboxItem).Value;
            }
            else
            {
                sendCommand += "eth_";
            }


            pcapHandler.RequestEnqueue(currentCPU, sendCommand, OthersParameters.ANSWER_TIMEOUT);
        }

        /// <summary>
        /// Keeps roles apart: choosing the Datalink interface for IP clears the Datalink choice
        /// (-1), and choosing the Powerlink one resets Powerlink to index 0. Then only the
        /// selected, active row is marked GotSpecialIp.
        /// </summary>
        private void IPInterfaceCombo_SelectChanged(object sender, EventArgs e)
        {
            if (BindingUserInterface.SelectedIndexDatalinkIP != -1 &&
                BindingUserInterface.SelectedValueDatalinkIP == BindingUserInterface.SelectedValueIP) 
                BindingUserInterface.SelectedIndexDatalinkIP = -1;
            if (BindingUserInterface.SelectedIndexPowerlinkIP != -1 &&
                BindingUserInterface.SelectedValuePowerlinkIP == BindingUserInterface.SelectedValueIP)
                BindingUserInterface.SelectedIndexPowerlinkIP = 0;
            foreach (var currentInterface in BindingUserInterface.EthFormData)
            {
                if (BindingUserInterface.SelectedIndexIP >= 0 &&
                    currentInterface.Name == BindingUserInterface.InterfaceIP[BindingUserInterface.SelectedIndexIP].ToString())
                {
                    if (!currentInterface.InterfaceIsOff)
                    {
                        currentInterface.GotSpecialIp = true;
                    }
                }
                else
                    currentInterface.GotSpecialIp = false;
            }
        }

        /// <summary>
        /// Same rule for the Datalink role. InterfaceIP is indexed with the Datalink index, which
        /// works because RefreshCombos fills both lists identically.
        /// </summary>
        private void DatalinkIPInterfaceCombo_SelectChanged(object sender, EventArgs e)
        {
            if (BindingUserInterface.SelectedIndexIP != -1 &&
                BindingUserInterface.SelectedValueIP == BindingUserInterface.SelectedValueDatalinkIP)
                BindingUserInterface.SelectedIndexIP = -1;
            if (BindingUserInterface.SelectedIndexPowerlinkIP != -1 &&
                BindingUserInterface.SelectedValuePowerlinkIP == BindingUserInterface.SelectedValueDatalinkIP)
                BindingUserInterface.SelectedIndexPowerlinkIP = 0;
            foreach (var currentInterface in BindingUserInterface.EthFormData)
            {
                if (BindingUserInterface.SelectedIndexDatalinkIP >= 0 &&
                    currentInterface.Name == BindingUserInterface.InterfaceIP[BindingUserInterface.SelectedIndexDatalinkIP].ToString())
                {
                    if (!currentInterface.InterfaceIsOff)
                    {
                        currentInterface.GotSpecialDatalink = true;
                    }
                }
                else
                    currentInterface.GotSpecialDatalink = false;
            }
        }
        
        private void UplinkIPInterfaceCombo_SelectChanged(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// A Powerlink choice that equals the IP or Datalink interface clears that role. Powerlink
        /// itself never stays below index 0.
        /// </summary>
        private void PowerlinkIPInterfaceCombo_SelectChanged(object sender, EventArgs e)
        {
            if (BindingUserInterface.SelectedIndexIP != -1 &&
                BindingUserInterface.SelectedValueIP == BindingUserInterface.SelectedValuePowerlinkIP)
                BindingUserInterface.SelectedIndexIP = -1;
            if (BindingUserInterface.SelectedIndexDatalinkIP != -1 &&
                BindingUserInterface.SelectedValueDatalinkIP == BindingUserInterface.SelectedValuePowerlinkIP)
                BindingUserInterface.SelectedIndexDatalinkIP = -1;
            if (BindingUserInterface.SelectedIndexPowerlinkIP < 0)
                BindingUserInterface.SelectedIndexPowerlinkIP = 0;
        }

        /// <summary>
        /// Drops application data so a later load starts from empty dictionaries.
        /// </summary>
        private void Settings_Form_FormClosing(object sender, System.Windows.Forms.FormClosingEventArgs e)
        {
            apps_state.Clear();
            apps_versions.Clear();
        }


        private void SendApplyNetconfig()
        {
            sendCommand = "apply netconfig";

            pcapHandler.RequestEnqueue(currentCPU, sendCommand, OthersParameters.ANSWER_TIMEOUT);
        }



        /// <summary>
        /// Asks before queuing "clear firmware;" and then waits on the modal wait form.
        /// </summary>
        private void ClearUPButton_Click(object sender, RoutedEventArgs e)
        {
            var message = "Программа пользователя " + envCPU + " будет удалена.\nЖелаете продолжить?";
            var caption = "ВНИМАНИЕ!";
            if ((MessageBox.Show(message, caption, MessageBoxButton.YesNo, MessageBoxImage.Exclamation)) ==
                MessageBoxResult.Yes)
            {
                sendCommand = "clear firmware;";
                pcapHandler.RequestEnqueue(currentCPU, sendCommand, OthersParameters.ANSWER_TIMEOUT);
                ShowWaitForm();
            }
        }

        /// <summary>
        /// rsyslogSupport is set only by the apps_version reply, so the first call in a session
        /// sends nothing until that reply has been parsed.
        /// </summary>
        private void GetRsyslogData()
        {
            if (!currentCPU.isDeviceCPU545() && rsyslogSupport)
            {
                sendCommand = "get rsyslog;";
                pcapHandler.RequestEnqueue(currentCPU, sendCommand, OthersParameters.ANSWER_TIMEOUT);
            }
        }

        private void GetLastIsagrafMessage_Click(object sender, RoutedEventArgs e)
        {
            sendCommand = "get first_message;";
            pcapHandler.RequestEnqueue(currentCPU, sendCommand, OthersParameters.ANSWER_TIMEOUT);
        }

        private void GetLastIsagrafMessage()
        {
            sendCommand = "get first_message;";
            pcapHandler.RequestEnqueue(currentCPU, sendCommand, OthersParameters.ANSWER_TIMEOUT);
        }

        /// <summary>
        /// Starts the chain in which each complete next_message reply requests the following one.
        /// </summary>
        private void GetAllIsagrafMessage_Click(object sender, RoutedEventArgs e)
        {
            sendCommand = "get next_message;";
            pcapHandler.RequestEnqueue(currentCPU, sendCommand, OthersParameters.ANSWER_TIMEOUT);
        }

        private void AddIsagrafMessageToList(string ts, string type, string code, string param, string message)
        {
            uiContext.Send(_ =>
            {
                IsagrafData.Add(new UserApplicationIsagrafMessages
                {
                    DateTimeError = ts,
                    TypeError = GetTypeMessage(type),
                    CodeError = code,
                    ParameterError = param,
                    MessageError = message
                });
                BindingUserInterface.IsagrafMessages = IsagrafData;
            }, null);
        }

        /// <summary>
        /// At least one ticked row with a valid address and non-empty port is required. Each ticked
        /// row with a port from 1 to 65534 is added once as "ip:&lt;numeric
        /// address&gt;:&lt;port&gt;;", followed by one token per ticked category. Example: "set
        /// rsyslog ip:&lt;n&gt;:514;err;auth;". The settings are then read back.
        /// </summary>
        private void SetRsyslogData_Click(object sender, RoutedEventArgs e)
        {
            sendCommand = "set rsyslog ";

            if (BindingUserInterface.RsyslogNetworkSettings.Any(x =>
                    x.CheckIP && x.AddressIP != "" && x.PortIP != "" && (functions.isIpAcceptible(x.AddressIP, out var _))))
            {
                foreach (RsyslogIpSettings settings in BindingUserInterface.RsyslogNetworkSettings)
                {
                    if (settings.AddressIP != "" && settings.PortIP != "" && Convert.ToInt32(settings.PortIP) > 0 && Convert.ToUInt64(settings.PortIP) < 65535 && settings.CheckIP && (functions.isIpAcceptible(settings.AddressIP, out var _)) && sendCommand.IndexOf(functions.convetIptoULongAsString(settings.AddressIP) + ":" + settings.PortIP) == -1)
                    {
                        sendCommand = sendCommand + "ip:" + functions.convetIptoULongAsString(settings.AddressIP) + ":" + settings.PortIP + ";";
                    }
                }

                // Adding null leaves the string unchanged, so unticked categories add nothing.
                sendCommand += BindingUserInterface.RsyslogApplicationSoftwareErrorsBool ? "err;" : null;
                sendCommand += BindingUserInterface.RsyslogAuthorizationBool ? "auth;" : null;
                sendCommand += BindingUserInterface.RsyslogPreferredAuthorizationBool ? "authp;" : null;
                sendCommand += BindingUserInterface.RsyslogLogFtpBool ? "ftp;" : null;
                sendCommand += BindingUserInterface.RsyslogEthBool ? "lnk;" : null;
                sendCommand += BindingUserInterface.RsyslogPlcBool ? "plc;" : null;
                sendCommand += BindingUserInterface.RsyslogIsagrafBool ? "rnt;" : null;
                sendCommand += BindingUserInterface.RsyslogDaemonBool ? "dmn;" : null;
                sendCommand += BindingUserInterface.RsyslogChronyBool ? "chro;" : null;
                sendCommand += BindingUserInterface.RsyslogSdcardBool ? "mmc;" : null;
                sendCommand += BindingUserInterface.RsyslogUpdateBool ? "upd;" : null;

                pcapHandler.RequestEnqueue(currentCPU, sendCommand, OthersParameters.ANSWER_TIMEOUT);
                Thread.Sleep(100);
                // Обновляем данные. 
                GetRsyslogData();
            }
            else
            {
                logger.LogWrite(LogWriter.logLevel.None, "Wrong log settings.");
                MessageBox.Show("Проверьте сетевые настройки логирования!", "Error");
            }
        }

        /// <summary>
        /// The text box's TabIndex is used as the row index. A valid address that matches the
        /// device's stored address and port shows "OK", a different one shows "Новый", and an
        /// invalid one shows "---". Before any rsyslog reply the stored list is empty, so the
        /// lookup throws and is logged.
        /// </summary>
        private void AddressIpTextChanged(object sender, TextChangedEventArgs e)
        {
            int index;
            try
            {
                index = ((Control) sender).TabIndex;
                uiContext.Send(_ =>
                {
                    if (functions.isIpAcceptible(BindingUserInterface.RsyslogNetworkSettings[index].AddressIP, out var _))
                    {
                        // ReSharper disable once PossibleNullReferenceException
                        if (BindingUserInterface.RsyslogNetworkSettings[index].AddressIP == IPAddress.Parse(currentRsyslogParamsIP[index].Split(':')[1]).ToString() && BindingUserInterface.RsyslogNetworkSettings[index].PortIP == currentRsyslogParamsIP[index].Split(':')[2])
                        {
                            BindingUserInterface.RsyslogNetworkSettings[index].StatusIP = "OK";
                        }
                        else
                        {
                            BindingUserInterface.RsyslogNetworkSettings[index].StatusIP = "Новый";
                        }
                    }
                    else
                    {
                        BindingUserInterface.RsyslogNetworkSettings[index].StatusIP = "---";
                    }
                }, null);
            }
            catch (Exception exception)
            {
                logger.LogWrite(LogWriter.logLevel.None, "Address ip text change exception occured.");
                logger.LogWrite(LogWriter.logLevel.Testing, exception.ToString());
            }
        }

        /// <summary>
        /// The command follows the button caption set by ApplyRsyslogData, then the state is read
        /// back to update it.
        /// </summary>
        private void SetRsyslogState_Click(object sender, RoutedEventArgs e)
        {
            if (BindingUserInterface.RsyslogStateContentButton == "Выключить")
            {
                sendCommand = "stop rsyslog;";
                pcapHandler.RequestEnqueue(currentCPU, sendCommand, OthersParameters.ANSWER_TIMEOUT);
            }
            else if (BindingUserInterface.RsyslogStateContentButton == "Включить")
            {
                sendCommand = "start rsyslog;";
                pcapHandler.RequestEnqueue(currentCPU, sendCommand, OthersParameters.ANSWER_TIMEOUT);
            }
            // Обновляем данные. 
            GetRsyslogData();

        }

        private void ClearIsagrafMessagesListView_Click(object sender, RoutedEventArgs e)
        {
            uiContext.Send(_ =>
            {
                IsagrafData.Clear();
                BindingUserInterface.IsagrafMessages = IsagrafData;
            }, null);
        }

        private void SelectAllIsagrafMessagesListView_Click(object sender, RoutedEventArgs e)
        {
            SelectAllValues();
        }

        private void CopySelectedIsagrafMessagesListView_Click(object sender, RoutedEventArgs e)
        {
            CopySelectedValuesToClipboard();
        }

        // Выбираем все настройки в логировании. 

        private void RsysloAllRules_click(object sender, RoutedEventArgs e)
        {
            BindingUserInterface.RsyslogApplicationSoftwareErrorsBool = BindingUserInterface.RsyslogAllRules;
            BindingUserInterface.RsyslogAuthorizationBool = BindingUserInterface.RsyslogAllRules;
            BindingUserInterface.RsyslogPreferredAuthorizationBool = BindingUserInterface.RsyslogAllRules;
            BindingUserInterface.RsyslogLogFtpBool = BindingUserInterface.RsyslogAllRules;
            BindingUserInterface.RsyslogEthBool = BindingUserInterface.RsyslogAllRules;
            BindingUserInterface.RsyslogPlcBool = BindingUserInterface.RsyslogAllRules;
            BindingUserInterface.RsyslogIsagrafBool = BindingUserInterface.RsyslogAllRules;
            BindingUserInterface.RsyslogDaemonBool = BindingUserInterface.RsyslogAllRules;
            BindingUserInterface.RsyslogChronyBool = BindingUserInterface.RsyslogAllRules;
            BindingUserInterface.RsyslogSdcardBool = BindingUserInterface.RsyslogAllRules;
            BindingUserInterface.RsyslogUpdateBool = BindingUserInterface.RsyslogAllRules;
        }

        // Выделяем все значения в таблице. 

        private void SelectAllValues()
        {
            IsagrafMessageListView.SelectAllCells();
        }

        private void CurrentTimeZone_DropDownOpened(object sender, EventArgs e)
        {
            InitComboBoxWithTimeZone();
        }

        private void CopySelectedValuesToClipboard()
        {
            ApplicationCommands.Copy.Execute(null, IsagrafMessageListView);
            System.Windows.Clipboard.GetData(System.Windows.DataFormats.Text);
            IsagrafMessageListView.UnselectAllCells();
        }

        /// <summary>
        /// Sends an empty argument object to the mediator's AckDataFromACP.
        /// </summary>
        private void NetworkSettingsToCPUButton_Click(object sender, RoutedEventArgs e)
        {
            FailoverDataEventArgs args = new FailoverDataEventArgs();
            mediator.AckDataFromACP(args);
        }

        /// <summary>
        /// The visible text box and the password box are synced when switching. Both change
        /// handlers store the text in newPassword and enable Set only when PasswordManager accepts
        /// it.
        /// </summary>
        private void ShowPassword_Checked(object sender, RoutedEventArgs e)
        {
            NewPasswordUnmaskedField.Text = NewPasswordField.Password;
            NewPasswordUnmaskedField.Visibility = Visibility.Visible;
            NewPasswordUnmaskedField.Focus();
        }

        private void ShowPassword_Unchecked(object sender, RoutedEventArgs e)
        {
            NewPasswordField.Password = NewPasswordUnmaskedField.Text;
            NewPasswordUnmaskedField.Visibility = Visibility.Collapsed;
            NewPasswordField.Focus();
        }

        private void NewPasswordField_PasswordChanged(object sender, RoutedEventArgs e)
        {
            var passwordBox = ((PasswordBox)sender);

            newPassword = passwordBox.Password;
            BindingUserInterface.EnableSetPassword = PasswordManager.PasswordIsValid(newPassword);
        }

        private void NewPasswordUnmaskedField_TextChanged(object sender, TextChangedEventArgs e)
        {
            var textBox = (TextBox)sender;
            newPassword = textBox.Text;
            BindingUserInterface.EnableSetPassword = PasswordManager.PasswordIsValid(newPassword);
        }

        /// <summary>
        /// An empty hash after "set password " is used to clear the device password.
        /// </summary>
        private void ClearPassword_Click(object sender, RoutedEventArgs e)
        {
            ActionSetPassword("set password ");
        }

        private void AcceptNewPassword_Click(object sender, RoutedEventArgs e)
        {
            // The device password is sent as a hash computed by PasswordManager from the device
            // and the new text.
            ActionSetPassword("set password " + PasswordManager.HashValue(currentCPU, newPassword));
        }

        private void ShowPasswordFTP_Checked(object sender, RoutedEventArgs e)
        {
            NewPasswordUnmaskedFieldFTP.Text = NewPasswordFieldFTP.Password;
            NewPasswordUnmaskedFieldFTP.Visibility = Visibility.Visible;
            NewPasswordUnmaskedFieldFTP.Focus();
        }

        private void ShowPasswordFTP_Unchecked(object sender, RoutedEventArgs e)
        {
            NewPasswordFieldFTP.Password = NewPasswordUnmaskedFieldFTP.Text;
            NewPasswordUnmaskedFieldFTP.Visibility = Visibility.Collapsed;
            NewPasswordFieldFTP.Focus();
        }

        private void NewPasswordFieldFTP_PasswordChanged(object sender, RoutedEventArgs e)
        {
            var passwordBox = ((PasswordBox)sender);

            newPasswordFTP = passwordBox.Password;
            BindingUserInterface.EnableSetPasswordFTP = PasswordManager.PasswordIsValid(newPasswordFTP);
        }

        private void NewPasswordUnmaskedFieldFTP_TextChanged(object sender, TextChangedEventArgs e)
        {
            var textBox = (TextBox)sender;
            newPasswordFTP = textBox.Text;
            BindingUserInterface.EnableSetPasswordFTP = PasswordManager.PasswordIsValid(newPasswordFTP);
        }

        /// <summary>
        /// Resets the FTP password by sending the literal value "isagraf".
        /// </summary>
        private void ClearPasswordFTP_Click(object sender, RoutedEventArgs e)
        {
            ActionSetPassword("set ftp_password isagraf");
        }

        private void AcceptNewPasswordFTP_Click(object sender, RoutedEventArgs e)
        {
            // The FTP password goes into the command as typed, without hashing.
            ActionSetPassword("set ftp_password " + newPasswordFTP);
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Each call replaces the TCS, so only the latest waiter is completed by the next two-field
        /// allowed_ip reply.
        /// </summary>
        internal async Task GetAllowedIpServiceStatusFromDevice()
        {
            waitingForAllowedIpStatusTCS = new TaskCompletionSource<bool>();

            sendCommand = "get allowed_ip;";
            pcapHandler.RequestEnqueue(currentCPU, sendCommand, OthersParameters.ANSWER_TIMEOUT);

            await waitingForAllowedIpStatusTCS.Task;
        }


        /// <summary>
        /// The interface combo lists aliases from InterfacesListToAddAllowedIP, with the first key
        /// preselected. A confirmed entry is numbered after the last row, and duplicates are
        /// dropped by AddAllowedIpToList.
        /// </summary>
        private void AllowedIpAddButton_Click(object sender, RoutedEventArgs e)
        {
            allowedIpForm = new AllowedIpForm();
            allowedIpForm.AllowedIpInterfaceCmbx.ItemsSource = InterfacesListToAddAllowedIP.Keys;

            allowedIpForm.AllowedIpInterfaceCmbx.SelectedIndex = 0;
            allowedIpForm.TurnOnAllowedIp.IsChecked = true;
            allowedIpForm.ShowDialog();

            try
            {
                if (allowedIpForm.elementAllowedIp != null && allowedIpForm.elementAllowedIp.Check)
                {
                    AddAllowedIpToList((AllowedIpList.Items.Count + 1).ToString(),
                        allowedIpForm.elementAllowedIp.AllowedIP, allowedIpForm.elementAllowedIp.Mask,
                        allowedIpForm.elementAllowedIp.Interface,
                        allowedIpForm.elementAllowedIp.Status);
                    BindingUserInterface.Tag = true;
                }
            }
            catch (Exception exception)
            {
                logger.LogWrite(LogWriter.logLevel.None, "Add new allowed IP exception occured.");
                logger.LogWrite(LogWriter.logLevel.Testing, exception.ToString());
            }
        }

        /// <summary>
        /// The address is rewritten by IPAddress.Parse so rows from the device and from the dialog
        /// compare in one text form. A row with the same address, mask and interface is ignored
        /// even if its enabled flag differs.
        /// </summary>
        private void AddAllowedIpToList(string number, string IpAddr, string mask, string allowedIpInterface, bool status)
        {
            IpAddr = IPAddress.Parse(IpAddr).ToString();
            AllowedIP newItem = new AllowedIP()
                {Num = number, IP = IpAddr, Mask = mask, Interface = allowedIpInterface, Status = status};


            if (BindingUserInterface.DataGridAllowedIP.Count != 0)
            {
                foreach (var item in BindingUserInterface.DataGridAllowedIP)
                {
                    if (newItem.IP == item.IP && newItem.Mask == item.Mask && newItem.Interface == item.Interface)
                    {
                        return;
                    }
                }
            }

            uiContext.Send(_ => { BindingUserInterface.DataGridAllowedIP.Add(newItem); }, null);
        }


        /// <summary>
        /// Removes the selected row and marks the table as edited so the next save sends it.
        /// </summary>
        private void AllowedIpButtonDelete_Click(object sender, RoutedEventArgs e)
        {
            BindingUserInterface.Tag = true;
            BindingUserInterface.DataGridAllowedIP.RemoveAt(BindingUserInterface.DataGridAllowedIpSelectedIndex);
        }

        /// <summary>
        /// The button stays disabled until the device has reported the new service status.
        /// </summary>
        private async void ChangeAllowedIpStateButton_Click(object sender, RoutedEventArgs e)
        {
            ChangeAllowedIpStateButton.IsEnabled = false;

            await ChangeAllowedIpState();

            ChangeAllowedIpStateButton.IsEnabled = true;
        }

        /// <summary>
        /// If the service is on it is stopped. Otherwise the list is validated, sent and applied,
        /// and the service started. Either way the status is read back, which updates the label and
        /// button through PrepareForm.
        /// </summary>
        private async Task ChangeAllowedIpState()
        {
            if (BindingUserInterface.ChangeAllowedIpStatusTbContent == "Включён")
            {
                pcapHandler.RequestEnqueue(currentCPU, "stop allowed_ip", OthersParameters.ANSWER_TIMEOUT);
            }
            else if (CheckAllowedIps())
            {
                if (SendAllowedIpsToDevice())
                {
                    ApplyAllowedIp();
                    pcapHandler.RequestEnqueue(currentCPU, "start allowed_ip", OthersParameters.ANSWER_TIMEOUT);
                }
            }

            await GetAllowedIpServiceStatusFromDevice();
        }

        /// <summary>
        /// Validation applies only while the service is on, and an empty list can still be applied
        /// when it is off.
        /// </summary>
        private void AllowedIpButtonApply_Click(object sender, RoutedEventArgs e)
        {
            if (BindingUserInterface.ChangeAllowedIpStatusTbContent == "Включён")
            {
                if (!CheckAllowedIps())
                {
                    return;
                }
            }

            if (SendAllowedIpsToDevice())
            {
                ApplyAllowedIp();
            }
        }

        private void AllowedIpList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var selectedItemIsNotEmpty = 0 <= AllowedIpList.SelectedIndex;

            BindingUserInterface.EnableAllowedIpEdit = selectedItemIsNotEmpty;
            BindingUserInterface.EnableAllowedIpDelete = selectedItemIsNotEmpty;
        }

        /// <summary>
        /// Pre-fills the dialog from the selected row. A confirmed edit replaces that row numbered
        /// by its position, using the dialog's address text without IPAddress.Parse normalisation.
        /// </summary>
        private void AllowedIpButtonEdit_Click(object sender, RoutedEventArgs e)
        {
            if (AllowedIpList.SelectedItems.Count > 0)
            {
                allowedIpForm = new AllowedIpForm();
                allowedIpForm.AllowedIpInterfaceCmbx.ItemsSource = InterfacesListToAddAllowedIP.Keys;

                allowedIpForm.IpAddressNetwork.IpAddress =
                    BindingUserInterface.DataGridAllowedIP[BindingUserInterface.DataGridAllowedIpSelectedIndex].IP;
                allowedIpForm.MaskNetwork.Text =
                    BindingUserInterface.DataGridAllowedIP[BindingUserInterface.DataGridAllowedIpSelectedIndex].Mask;
                allowedIpForm.AllowedIpInterfaceCmbx.SelectedItem =
                    BindingUserInterface.DataGridAllowedIP[BindingUserInterface.DataGridAllowedIpSelectedIndex]
                        .Interface;
                allowedIpForm.TurnOnAllowedIp.IsChecked = BindingUserInterface
                    .DataGridAllowedIP[BindingUserInterface.DataGridAllowedIpSelectedIndex]
                    .Status;
                allowedIpForm.ShowDialog();

                if (allowedIpForm.elementAllowedIp.Check)
                {
                    uiContext.Send(_ =>
                    {
                        BindingUserInterface.DataGridAllowedIP[
                                BindingUserInterface.DataGridAllowedIpSelectedIndex] =
                            new AllowedIP
                            {
                                Num = (BindingUserInterface.DataGridAllowedIpSelectedIndex + 1).ToString(),
                                IP = allowedIpForm.elementAllowedIp.AllowedIP,
                                Mask = allowedIpForm.elementAllowedIp.Mask,
                                Interface = allowedIpForm.elementAllowedIp.Interface,
                                Status = allowedIpForm.elementAllowedIp.Status
                            };
                        BindingUserInterface.Tag = true;
                    }, null);
                }
            }
        }

        /// <summary>
        /// Counts enabled rows. With none, it shows a message (one text when rows exist, another
        /// when the table is empty) and returns false.
        /// </summary>
        private bool CheckAllowedIps()
        {
            var count = 0;
            foreach (var item in BindingUserInterface.DataGridAllowedIP)
            {
                if (item.Status)
                {
                    count++;
                }
            }

            if (count <= 0)
            {
                if (BindingUserInterface.ChangeAllowedIpStatusTbContent != "Выключен" ||
                    BindingUserInterface.ChangeAllowedIpStatusTbContent == "Выключен")
                {
                    if (AllowedIpList.Items.Count > 0)
                    {
                        MessageBox.Show(
                            "Не обнаружено ни одного включённого адреса! \n" +
                            "Добавьте хотя бы один включённый адрес в список, затем нажмите кнопку «Применить».\n" +
                            "Либо выключите режим «белых» адресов.",
                            "Ошибка!", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    }
                    else
                    {
                        MessageBox.Show(
                            "Не сохранено ни одного «белого» адреса! \n" +
                            "Добавьте адреса в таблицу, затем нажмите кнопку «Применить».",
                            "Ошибка!", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    }

                    return false;
                }
            }

            return true;
        }

        private bool SendAllowedIpsToDevice()
        {
            object tag = AllowedIpList.Tag;
            if (tag is bool && !(bool) tag)
            {
                return true;
            }

            try
            {
                if (AllowedIpList.Items.Count > 0 || BindingUserInterface.ChangeAllowedIpStatusTbContent == "Выключен")
                {
                    ClearAllowedIps();
                    var index = 1;
                    foreach (AllowedIP data in BindingUserInterface.DataGridAllowedIP)
                    {
                        var status = data.Status ? "1" : "0";
                        sendCommand = "set allowed_ip_" + index.ToString() + " ";
                        sendCommand += functions.convetIptoULongAsString(data.IP) + ";" + data.Mask + ";" +
                                       InterfacesListToAddAllowedIP[data.Interface] + ";" + status;

                        pcapHandler.RequestEnqueue(currentCPU, sendCommand, OthersParameters.ANSWER_TIMEOUT);

                        ++index;
                    }

                    return true;
                }

                MessageBox.Show("Таблица «белых» адресов пуста! \n" +
                                "Добавьте адреса в таблицу, затем нажмите кнопку «Применить».\n" +
                                "Либо выключите режим «белых» адресов.",
                    "Ошибка!", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return false;
            }
            catch (Exception e)
            {
                logger.LogWrite(LogWriter.logLevel.None, "Send allowed ip's exception occured.");
                logger.LogWrite(LogWriter.logLevel.Testing, e.ToString());
                return false;
            }
        }

        private void ApplyAllowedIp()
        {
            pcapHandler.RequestEnqueue(currentCPU, "apply allowed_ip", OthersParameters.ANSWER_TIMEOUT);
        }

        /// <summary>
        /// Empties the table and asks for the count; that reply then queues one request per entry.
        /// </summary>
        private void AllowedIpButtonGet_Click(object sender, RoutedEventArgs e)
        {
            BindingUserInterface.DataGridAllowedIP.Clear();
            GetAllowedIpCount();
        }

        private void GetAllowedIpCount()
        {
            sendCommand = "get allowed_ip_count";
            pcapHandler.RequestEnqueue(currentCPU, sendCommand, OthersParameters.ANSWER_TIMEOUT);
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            ActionOnClose();
            base.OnClosing(e);
        }

        /// <summary>
        /// Unsubscribes from the mediator and the queue so neither calls into this window after it
        /// closes.
        /// </summary>
        private void ActionOnClose()
        {
            readyToAcceptMessages = false;
            mediator.OnSendDataToCPU -= ReceiveFailoverDataFromACP;
            pcapHandler.queueIsEmpty -= AllowRefresh;
            // Without its handlers the closed window can be collected; its finalizer must not stop
            // the listeners and the queue that later windows and searches use.
            GC.SuppressFinalize(this);
        }


        /// <summary>
        /// New rows carry status -3, but the new-route flag makes them show "Новый". The number
        /// follows the last row.
        /// </summary>
        private void RouteAddButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                routeForm = new StaticRouteForm();
                routeForm.ShowDialog();
                if (routeForm.elementRoute.Check)
                {
                    AddRouteToList((RoutesList.Items.Count + 1).ToString(), routeForm.elementRoute.NetworkIP,
                        routeForm.elementRoute.Mask,
                        routeForm.elementRoute.GatewayIP, -3, true);
                    BindingUserInterface.Tag = true;
                }
            }
            catch (Exception exception)
            {
                logger.LogWrite(LogWriter.logLevel.None, "Add route exception occured.");
                logger.LogWrite(LogWriter.logLevel.Testing, exception.ToString());
            }
        }

        /// <summary>
        /// Removes the selected route and marks the table as edited for the next save.
        /// </summary>
        private void RouteDeleteButton_Click(object sender, RoutedEventArgs e)
        {
            BindingUserInterface.Tag = true;
            BindingUserInterface.DataGridRoute.RemoveAt(BindingUserInterface.DataGridRouteSelectedIndex);
        }

        /// <summary>
        /// Pre-fills the route dialog from the selected row. A confirmed edit replaces the row at
        /// the same position with status "Новый".
        /// </summary>
        private void RouteEditButton_Click(object sender, RoutedEventArgs e)
        {
            if (RoutesList.SelectedItems.Count > 0)
            {
                routeForm = new StaticRouteForm();
                routeForm.elementRoute.NetworkIP = BindingUserInterface.DataGridRoute[BindingUserInterface.DataGridRouteSelectedIndex].Subnet;
                routeForm.elementRoute.Mask = BindingUserInterface.DataGridRoute[BindingUserInterface.DataGridRouteSelectedIndex].Mask;
                routeForm.elementRoute.GatewayIP = BindingUserInterface.DataGridRoute[BindingUserInterface.DataGridRouteSelectedIndex].Gateway;
                routeForm.ShowDialog();
                if (routeForm.elementRoute.Check)
                {
                    uiContext.Send(_ =>
                    {
                        BindingUserInterface.DataGridRoute[BindingUserInterface.DataGridRouteSelectedIndex] =
                            new Route
                            {
                                Num = (BindingUserInterface.DataGridRouteSelectedIndex + 1).ToString(),
                                Subnet = routeForm.elementRoute.NetworkIP,
                                Mask = routeForm.elementRoute.Mask,
                                Gateway = routeForm.elementRoute.GatewayIP,
                                Status = "Новый"
                            };
                        BindingUserInterface.Tag = true;
                    }, null);
                }
            }
        }

        private void GetMaskIps()
        {
            sendCommand = "get mask_ip_addresses";
            pcapHandler.RequestEnqueue(currentCPU, sendCommand, OthersParameters.ANSWER_TIMEOUT);
        }

        /// <summary>
        /// Sends 1 or 0 from the checkbox and then reads the value back.
        /// </summary>
        private void SetMaskIps()
        {
            sendCommand = "set mask_ip_addresses " + (BindingUserInterface.MaskIps ? "1" : "0");
            pcapHandler.RequestEnqueue(currentCPU, sendCommand, OthersParameters.ANSWER_TIMEOUT);

            GetMaskIps();
        }

        /// <summary>
        /// The checkbox stays disabled until the mask_ip_addresses reply re-enables it.
        /// </summary>
        private void MaskIpsBox_Click(object sender, RoutedEventArgs e)
        {
            BindingUserInterface.EnableMaskIps = false;
            SetMaskIps();
        }

        /// <summary>
        /// Resets the route grid before the route replies arrive. Adding is allowed only when the
        /// device has static routes enabled, and delete and edit wait for a selection.
        /// </summary>
        private void InitRouteListView()
        {
            uiContext.Send(_ => { BindingUserInterface.DataGridRoute.Clear(); }, null);
            BindingUserInterface.Tag = false;
            BindingUserInterface.EnableDeleteButton = false;
            BindingUserInterface.EnableFixButton = false;
            BindingUserInterface.EnableAddButton = currentCPU.isStaticRoutesEnabled();
        }

        private void AddRouteToList(string number, string network, string mask, string gateway, int status,
            bool newRoute = false)
        {
            uiContext.Send(_ =>
            {
                BindingUserInterface.DataGridRoute.Add(new Route
                    {Num = number, Subnet = network, Mask = mask, Gateway = gateway, Status = GetStatus(status, newRoute)});
            }, null);
        }

        /// <summary>
        /// New routes show "Новый". Device codes map as 0 to "Ок", -2 to "Не добавился", -3 to "Не
        /// добавлялся", and any other value to "Ошибка добавления".
        /// </summary>
        private string GetStatus(int status, bool newRoute)
        {
            if (newRoute)
            {
                return "Новый";
            }

            switch (status)
            {
                case 0:
                    return "Ок";
                case -2:
                    return "Не добавился";
                case -3:
                    return "Не добавлялся";
                default:
                    return "Ошибка добавления";
            }
        }


        /// <summary>
        /// Delete and edit are enabled only with static routes on and a row selected.
        /// </summary>
        private void RoutesListView_SelectedIndexChanged(object sender, RoutedEventArgs e)
        {
            var enable = currentCPU.isStaticRoutesEnabled() && RoutesList.SelectedItems.Count > 0;
            BindingUserInterface.EnableDeleteButton = enable;
            BindingUserInterface.EnableFixButton = enable;
        }

        private void RoutesListView_DoubleClicked(object sender, RoutedEventArgs e)
        {
            RouteEditButton_Click(sender, e);
        }

        /// <summary>
        /// Accepts any message starting with "encrypt setting". With exactly five fields it shows
        /// the validity start, validity end, common name and organisation; otherwise the fields are
        /// cleared.
        /// </summary>
        public bool ReceiveEncryptSettings(string mess)
        {
            if (mess.StartsWith("encrypt setting"))
            {
                string[] args = mess.Split(';');

                if (args.Length == 5)
                {
                    BindingUserInterface.CertTimeBeforeText = args[1];
                    BindingUserInterface.CertTimeAfterText = args[2];
                    BindingUserInterface.CommonNameText = args[3];
                    BindingUserInterface.OrganizationNameText = args[4];
                }
                else
                {
                    BindingUserInterface.CertTimeBeforeText = null;
                    BindingUserInterface.CertTimeAfterText = null;
                    BindingUserInterface.CommonNameText = null;
                    BindingUserInterface.OrganizationNameText = null;
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Enables or disables every encryption control together from the device's OPC UA support,
        /// and returns that flag for InitEncryptMenuItem.
        /// </summary>
        public bool SetEncryptControlAccess()
        {
            var isEnabled = currentCPU.DeviceSupportsOpcUa();

            BindingUserInterface.CertFilenameEnable = isEnabled;
            BindingUserInterface.KeyFilenameEnable = isEnabled;
            BindingUserInterface.GetEncryptSettingsEnable = isEnabled;
            BindingUserInterface.DeleteEncryptSettingsEnable = isEnabled;
            BindingUserInterface.SetEncryptSettingsEnable = isEnabled;
            BindingUserInterface.GenerateKeyForEncryptEnable = isEnabled;
            BindingUserInterface.MoveEncryptSettingsEnable = isEnabled;

            return isEnabled;
        }

        private void SetIoBootloaderAccess()
        {
            BindingUserInterface.IdModuleCanEnable = currentCPU.isDeviceCPU();
        }

        /// <summary>
        /// Both trimmed names must be 1 to 255 characters and must not contain '*', '/', ',', ';',
        /// ':', a space or "..". The command lists the key file before the certificate, as in
        /// "apply encrypt setting key.pem;cert.pem;".
        /// </summary>
        private void SetEncryptSettings_Click(object sender, RoutedEventArgs e)
        {
            var certFilename = BindingUserInterface.CertFilenameText.Trim();
            var keyFilename = BindingUserInterface.KeyFilenameText.Trim();

            if (certFilename.Length == 0 || keyFilename.Length == 0)
            {
                System.Windows.MessageBox.Show("Имена файлов не должны быть пустыми", "ВНИМАНИЕ!");
                return;
            }

            if (certFilename.Length > 255 || keyFilename.Length > 255)
            {
                System.Windows.MessageBox.Show("Имена файлов не должны превышать 255 символов", "ВНИМАНИЕ!");
                return;
            }

            var bad_chars = "*/,;: ".ToCharArray();

            if (certFilename.IndexOfAny(bad_chars) != -1 || keyFilename.IndexOfAny(bad_chars) != -1)
            {
                System.Windows.MessageBox.Show("Имена файлов не должны содержать символы \"*/,:;\" или пробел",
                    "ВНИМАНИЕ!");
                return;
            }

            if (certFilename.Contains("..") || keyFilename.Contains(".."))
            {
                System.Windows.MessageBox.Show("Имена файлов не должны содержать две точки (\"..\")", "ВНИМАНИЕ!");
                return;
            }

            sendCommand = "apply encrypt setting " + keyFilename + ";" + certFilename + ";";
            pcapHandler.RequestEnqueue(currentCPU, sendCommand, OthersParameters.ANSWER_TIMEOUT);
        }

        private void GetEncryptSettings_Click(object sender, RoutedEventArgs e)
        {
            GetEncryptSettings();
        }

        /// <summary>
        /// opcUaSupport starts false and is set only from the apps_version reply, so nothing is
        /// sent before that reply has been parsed.
        /// </summary>
        public void GetEncryptSettings()
        {
            if (opcUaSupport)
            {
                sendCommand = "get encrypt setting";
                pcapHandler.RequestEnqueue(currentCPU, sendCommand, OthersParameters.ANSWER_TIMEOUT);
            }
        }

        private void DeleteEncryptSettings_Click(object sender, RoutedEventArgs e)
        {
            sendCommand = "delete encrypt setting";
            pcapHandler.RequestEnqueue(currentCPU, sendCommand, OthersParameters.ANSWER_TIMEOUT);
        }

        /// <summary>
        /// Uses the longer WAITING_FOR_ENCRYPT_SETTINGS timeout and blocks on the wait form while
        /// the device creates default settings.
        /// </summary>
        private void GenerateKeyForEncrypt_Click(object sender, RoutedEventArgs e)
        {
            sendCommand = "set default encrypt setting";
            pcapHandler.RequestEnqueue(currentCPU, sendCommand, OthersParameters.WAITING_FOR_ENCRYPT_SETTINGS);
            ShowWaitForm();
        }

        private void MoveEncryptSettings_Click(object sender, RoutedEventArgs e)
        {
            sendCommand = "move encrypt setting";
            pcapHandler.RequestEnqueue(currentCPU, sendCommand, OthersParameters.ANSWER_TIMEOUT);
        }

        /// <summary>
        /// Input containing anything besides digits and dots is blocked: "a" matches the pattern
        /// and is handled, while "1" passes. A single space also passes here, and
        /// IsIpPreviewKeyDown stops the Space key.
        /// </summary>
        private void IsIpPreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            if (!System.Text.RegularExpressions.Regex.Match(e.Text, "[^0-9.]+").Success || e.Text == " ")
            {
                return;
            }

            e.Handled = true;
        }

        private void IsIntPreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            if (!System.Text.RegularExpressions.Regex.Match(e.Text, "[^0-9]+").Success || e.Text == " ")
            {
                return;
            }

            e.Handled = true;
        }

        private void IsIpPreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Space)
            {
                return;
            }

            e.Handled = true;
        }

        /// <summary>
        /// The parameter is the whole command, not only the password. The tab and refresh button
        /// are disabled while the answer is awaited. A true task result shows success or failure
        /// according to taskResult; a false one shows nothing.
        /// </summary>
        public async void ActionSetPassword(string newPassword)
        {
            Cursor = Cursors.Wait;

            BindingUserInterface.EnableRefreshButton = false;
            SettingsTab.IsEnabled = false;

            waitingForAnswerTCS = new TaskCompletionSource<bool>();
            pcapHandler.RequestEnqueue(currentCPU, newPassword, OthersParameters.ANSWER_TIMEOUT);
            await waitingForAnswerTCS.Task;
            if (waitingForAnswerTCS.Task.Result)
            {
                if (taskResult)
                {
                    System.Windows.MessageBox.Show("Пароль обновлён.", "Успешно!", MessageBoxButton.OK,
                        MessageBoxImage.Information);
                }
                else
                {
                    System.Windows.MessageBox.Show("Пароль не обновлён.", "Ошибка!", MessageBoxButton.OK,
                        MessageBoxImage.Error);
                }
            }

            SettingsTab.IsEnabled = true;
            BindingUserInterface.EnableRefreshButton = true;
            Cursor = Cursors.Arrow;
        }

        public void InterfaceIsOff_OnCheck(object sender, EventArgs e)
        {
            var current_interface = BindingUserInterface.EthFormData[BindingUserInterface.SelectedInterfaceIndex];
            var interface_postfix = current_interface.TagName.Replace("eth_", "") + ".1";

            if (!current_interface.InterfaceIsOff)
            {
                if (current_interface.IP_Primary == "0.0.0.0")
                {
                    current_interface.IP_Primary = "192.168." + interface_postfix;
                }

                if (current_interface.IP_Secondary == "0.0.0.0")
                {
                    current_interface.IP_Secondary = current_interface.IP_Primary.IncreaseIp();
                }
            }
            // Перекомпоновываем комбо-бокс интерфейса IP. 

            FilterInterfacesList();
        }

        /// <summary>
        /// Maps runtime message type codes: "1" to Warn, "2" to Err, "3"–"5" to Config, and
        /// anything else to "-".
        /// </summary>
        internal static string GetTypeMessage(string typemsg)
        {
            switch (typemsg)
            {
                case "1":
                    return "Warn";
                case "2":
                    return "Err";
                case "3":
                case "4":
                case "5":
                    return "Config";
                default:
                    return "-";
            }
        }

        /// <summary>
        /// One entry of the subnet comparison in CheckAllEthernetAddresses. Ip_uint holds the
        /// address ANDed with its mask, and Ip and Alias are used in the message.
        /// </summary>
        private class LocalAddress
        {
            public string Ip { get; set; }

            public uint Ip_uint { get; set; }

            public string Alias { get; set; }
        }

        private delegate void NewDelegate();

        private delegate void SetIncomingNTPCallback(string ntp);

        private delegate void SetIncomingTimeCallback(string dt);

        private delegate bool updateFormCallback(string data);
    }
}
