/*
 * Keeps the settings window's state in bindable properties: texts, enable flags, visibilities,
 * selected indexes and the collections behind its grids and combos. Each setter writes its backing
 * field first and then calls RaisePropertyChanged with the property's name as a literal string,
 * which fires the PropertyChanged event that bindings listen to. Collections reach the view in two
 * ways. Assigning a new one through a setter announces the property, while a change to the current
 * one is reported by the collection itself; ClearCombosItemsSources uses that second path for the
 * four special-interface combos. No setter checks, converts or links its value to another
 * property, so pairs such as a selected index and a selected value, or EnableNTP and DisableNTP,
 * stay in step only as far as the calling code sets both.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;

namespace fallover
{
    /// <summary>
    /// View model for the settings window. Every setter raises PropertyChanged with its property's
    /// name on each assignment, even when the value is unchanged.
    /// </summary>
    public class BindingSettingsWindow : INotifyPropertyChanged
    {
        /// <summary>
        /// Shown as the Text of the entry that ClearCombosItemsSources puts first in the uplink and
        /// powerlink lists. It is private, so only this class can refer to it; other code sees the
        /// entry only through the lists.
        /// </summary>
        private const string NO_INTERFACE_TEXT = "Нет";
        /// <summary>
        /// Both lists get this same Value from the one constant, so changing it changes what every
        /// no-interface entry carries.
        /// </summary>
        private const string NO_INTERFACE_VALUE = "eth_";

        private string title;
        /// <summary>
        /// Starts null, so a binding to it shows nothing until the first assignment.
        /// </summary>
        public string Title
        {
            get
            {
                return title;
            }
            set
            {
                // The field is written before the event is raised, so a handler that reads Title
                // inside PropertyChanged already gets the new value; the same order holds in each
                // setter below.
                title = value;
                // The string must match the property name exactly, case included. Raising "title"
                // would leave a binding to Title without updates, and the compiler does not check
                // the string. The same holds for each setter in the class.
                RaisePropertyChanged("Title");
            }
        }

        private int loadBarValue;
        /// <summary>
        /// No range is enforced: any int, negative or larger than a bar's maximum, is stored and
        /// announced as given.
        /// </summary>
        public int LoadBarValue
        {
            get
            {
                return loadBarValue;
            }
            set
            {
                loadBarValue = value;
                RaisePropertyChanged("LoadBarValue");
            }
        }

        /// <summary>
        /// Defaults to false, so anything bound to it reads disabled until code sets it true.
        /// </summary>
        private bool enableRefreshButton;
        public bool EnableRefreshButton
        {
            get
            {
                return enableRefreshButton;
            }
            set
            {
                enableRefreshButton = value;
                RaisePropertyChanged("EnableRefreshButton");
            }
        }

        private ObservableCollection<InterfacesSettings> ethFormData;
        /// <summary>
        /// Null until assigned. Assigning a new collection raises EthFormData, while adding or
        /// removing items in the current one relies on the ObservableCollection's own
        /// CollectionChanged. Edits to fields inside an InterfacesSettings item are not reported by
        /// anything in this class.
        /// </summary>
        public ObservableCollection<InterfacesSettings> EthFormData
        {
            get
            {
                return ethFormData;
            }
            set
            {
                ethFormData = value;
                RaisePropertyChanged("EthFormData");
            }
        }

        /// <summary>
        /// Starts at -1 for no row. Nothing here compares it with EthFormData's count, so an index
        /// past the end, or any index while EthFormData is null, is stored as given.
        /// </summary>
        private int selectedInterfaceIndex = -1;
        public int SelectedInterfaceIndex
        {
            get
            {
                return selectedInterfaceIndex;
            }
            set
            {
                selectedInterfaceIndex = value;
                RaisePropertyChanged("SelectedInterfaceIndex");
            }
        }

        /// <summary>
        /// The four special-interface combo sources are created once and only refilled in place, so
        /// the combos keep their ItemsSource.
        /// </summary>
        private ObservableCollection<ComboboxItem> interfaceIP = new ObservableCollection<ComboboxItem>();
        /// <summary>
        /// The getter hands out the live collection. Callers can add items directly, and the
        /// collection's CollectionChanged reports them with no PropertyChanged from here.
        /// </summary>
        public ObservableCollection<ComboboxItem> InterfaceIP
        {
            get
            {
                return interfaceIP;
            }
            set
            {
                // After a replacement, ClearCombosItemsSources clears the new collection, because
                // it reads the property and not a kept reference. Assigning null here would make
                // that method throw a NullReferenceException at Clear.
                interfaceIP = value;
                RaisePropertyChanged("InterfaceIP");
            }
        }

        private ObservableCollection<ComboboxItem> interfaceDatalinkIP = new ObservableCollection<ComboboxItem>();
        /// <summary>
        /// ClearCombosItemsSources empties this list with no placeholder, unlike the uplink and
        /// powerlink lists. Right after a clear it has zero items, so -1 is the only index that
        /// fits it.
        /// </summary>
        public ObservableCollection<ComboboxItem> InterfaceDatalinkIP
        {
            get
            {
                return interfaceDatalinkIP;
            }
            set
            {
                interfaceDatalinkIP = value;
                RaisePropertyChanged("InterfaceDatalinkIP");
            }
        }

        private ObservableCollection<ComboboxItem> interfaceUplinkIP = new ObservableCollection<ComboboxItem>();
        /// <summary>
        /// After ClearCombosItemsSources it holds exactly one item, so interfaces added afterwards
        /// start at index 1, not 0.
        /// </summary>
        public ObservableCollection<ComboboxItem> InterfaceUplinkIP
        {
            get
            {
                return interfaceUplinkIP;
            }
            set
            {
                interfaceUplinkIP = value;
                RaisePropertyChanged("InterfaceUplinkIP");
            }
        }

        private ObservableCollection<ComboboxItem> interfacePowerlinkIP = new ObservableCollection<ComboboxItem>();
        /// <summary>
        /// Laid out like the uplink list: after a clear, index 0 is the no-interface entry and
        /// later additions follow it.
        /// </summary>
        public ObservableCollection<ComboboxItem> InterfacePowerlinkIP
        {
            get
            {
                return interfacePowerlinkIP;
            }
            set
            {
                interfacePowerlinkIP = value;
                RaisePropertyChanged("InterfacePowerlinkIP");
            }
        }

        /// <summary>
        /// The four selected indexes start at -1, as a WPF Selector's own SelectedIndex does,
        /// meaning nothing is selected.
        /// </summary>
        private int selectedIndexIP = -1;
        /// <summary>
        /// Not linked to SelectedValueIP. Setting the index does not update the value, and setting
        /// the value does not move the index.
        /// </summary>
        public int SelectedIndexIP
        {
            get
            {
                return selectedIndexIP;
            }
            set
            {
                selectedIndexIP = value;
                RaisePropertyChanged("SelectedIndexIP");
            }
        }

        private int selectedIndexDatalinkIP = -1;
        /// <summary>
        /// The datalink list has no placeholder, so after a clear index 0 here is whatever was
        /// added first. In the uplink and powerlink lists, index 0 is the no-interface entry.
        /// </summary>
        public int SelectedIndexDatalinkIP
        {
            get
            {
                return selectedIndexDatalinkIP;
            }
            set
            {
                selectedIndexDatalinkIP = value;
                RaisePropertyChanged("SelectedIndexDatalinkIP");
            }
        }

        private int selectedIndexUplinkIP = -1;
        /// <summary>
        /// Once ClearCombosItemsSources has run, index 0 is the no-interface entry. For example,
        /// with two interfaces added after it the list has three items and the valid indexes are 0
        /// to 2.
        /// </summary>
        public int SelectedIndexUplinkIP
        {
            get
            {
                return selectedIndexUplinkIP;
            }
            set
            {
                selectedIndexUplinkIP = value;
                RaisePropertyChanged("SelectedIndexUplinkIP");
            }
        }

        private int selectedIndexPowerlinkIP = -1;
        /// <summary>
        /// Same layout as the uplink index: 0 means the no-interface entry, 1 and up the entries
        /// added after the clear.
        /// </summary>
        public int SelectedIndexPowerlinkIP
        {
            get
            {
                return selectedIndexPowerlinkIP;
            }
            set
            {
                selectedIndexPowerlinkIP = value;
                RaisePropertyChanged("SelectedIndexPowerlinkIP");
            }
        }

        private string selectedValueIP;
        /// <summary>
        /// Starts null and is a plain string; nothing in this class keeps it among the Values that
        /// InterfaceIP holds.
        /// </summary>
        public string SelectedValueIP
        {
            get
            {
                return selectedValueIP;
            }
            set
            {
                selectedValueIP = value;
                RaisePropertyChanged("SelectedValueIP");
            }
        }

        private string selectedValueDatalinkIP;
        public string SelectedValueDatalinkIP
        {
            get
            {
                return selectedValueDatalinkIP;
            }
            set
            {
                selectedValueDatalinkIP = value;
                RaisePropertyChanged("SelectedValueDatalinkIP");
            }
        }

        private string selectedValueUplinkIP;
        /// <summary>
        /// Starts null, which differs from "eth_", the Value of the no-interface entry. Null and
        /// "eth_" are therefore two distinct states of this property.
        /// </summary>
        public string SelectedValueUplinkIP
        {
            get
            {
                return selectedValueUplinkIP;
            }
            set
            {
                selectedValueUplinkIP = value;
                RaisePropertyChanged("SelectedValueUplinkIP");
            }
        }

        private string selectedValuePowerlinkIP;
        public string SelectedValuePowerlinkIP
        {
            get
            {
                return selectedValuePowerlinkIP;
            }
            set
            {
                selectedValuePowerlinkIP = value;
                RaisePropertyChanged("SelectedValuePowerlinkIP");
            }
        }

        private bool enableIP;
        /// <summary>
        /// One of four separate flags, one per special-interface combo. All four start false, and
        /// none is changed by ClearCombosItemsSources.
        /// </summary>
        public bool EnableIP
        {
            get
            {
                return enableIP;
            }
            set
            {
                enableIP = value;
                RaisePropertyChanged("EnableIP");
            }
        }

        private bool enableDatalinkIP;
        public bool EnableDatalinkIP
        {
            get
            {
                return enableDatalinkIP;
            }
            set
            {
                enableDatalinkIP = value;
                RaisePropertyChanged("EnableDatalinkIP");
            }
        }

        private bool enableUplinkIP;
        public bool EnableUplinkIP
        {
            get
            {
                return enableUplinkIP;
            }
            set
            {
                enableUplinkIP = value;
                RaisePropertyChanged("EnableUplinkIP");
            }
        }

        private bool enablePowerlinkIP;
        public bool EnablePowerlinkIP
        {
            get
            {
                return enablePowerlinkIP;
            }
            set
            {
                enablePowerlinkIP = value;
                RaisePropertyChanged("EnablePowerlinkIP");
            }
        }

        private ObservableCollection<Route> dataGridRoute;
        /// <summary>
        /// Null until assigned, unlike DataGridAllowedIP, which is created empty. Code that adds
        /// routes before an assignment would be calling Add on null.
        /// </summary>
        public ObservableCollection<Route> DataGridRoute
        {
            get
            {
                return dataGridRoute;
            }
            set
            {
                dataGridRoute = value;
                RaisePropertyChanged("DataGridRoute");
            }
        }

        private int dataGridRouteSelectedIndex = -1;
        /// <summary>
        /// Starts at -1 for no row and is not checked against the route count.
        /// </summary>
        public int DataGridRouteSelectedIndex
        {
            get
            {
                return dataGridRouteSelectedIndex;
            }
            set
            {
                dataGridRouteSelectedIndex = value;
                RaisePropertyChanged("DataGridRouteSelectedIndex");
            }
        }

        /// <summary>
        /// Carried by the Tag of both the route table and the allowed-IP table. True means one of
        /// them was edited since the routes were last loaded and must be sent to the device; false
        /// makes the send skip both.
        /// </summary>
        private bool tag;
        public bool Tag
        {
            get
            {
                return tag;
            }
            // Changes only when assigned. Nothing here listens to the route or allowed-IP
            // collections, so an edit counts as one only if code sets this to true.
            set
            {
                tag = value;
                RaisePropertyChanged("Tag");
            }
        }

        private bool enableAddButton;
        /// <summary>
        /// The add, delete and fix flags all start false. Nothing here ties them to any selected
        /// index, so each keeps the value last assigned even when a selection returns to -1.
        /// </summary>
        public bool EnableAddButton
        {
            get
            {
                return enableAddButton;
            }
            set
            {
                enableAddButton = value;
                RaisePropertyChanged("EnableAddButton");
            }
        }

        private bool enableDeleteButton;
        public bool EnableDeleteButton
        {
            get
            {
                return enableDeleteButton;
            }
            set
            {
                enableDeleteButton = value;
                RaisePropertyChanged("EnableDeleteButton");
            }
        }

        private bool enableFixButton;
        public bool EnableFixButton
        {
            get
            {
                return enableFixButton;
            }
            set
            {
                enableFixButton = value;
                RaisePropertyChanged("EnableFixButton");
            }
        }

        private bool allowedIpSupport;
        /// <summary>
        /// Starts false, and nothing in this class changes it; only an assignment from outside
        /// turns it on.
        /// </summary>
        public bool AllowedIpSupport
        {
            get
            {
                return allowedIpSupport;
            }
            set
            {
                allowedIpSupport = value;
                RaisePropertyChanged("AllowedIpSupport");
            }
        }

        private ObservableCollection<AllowedIP> dataGridAllowedIP = new ObservableCollection<AllowedIP>();
        /// <summary>
        /// Created empty at construction, so Add works before any assignment. A collection assigned
        /// through the setter replaces it in the binding, and the old instance is left as it was.
        /// </summary>
        public ObservableCollection<AllowedIP> DataGridAllowedIP
        {
            get
            {
                return dataGridAllowedIP;
            }
            set
            {
                dataGridAllowedIP = value;
                RaisePropertyChanged("DataGridAllowedIP");
            }
        }

        private int dataGridAllowedIpSelectedIndex = -1;
        /// <summary>
        /// Starts at -1 for no row; the count of DataGridAllowedIP is not checked.
        /// </summary>
        public int DataGridAllowedIpSelectedIndex
        {
            get
            {
                return dataGridAllowedIpSelectedIndex;
            }
            set
            {
                dataGridAllowedIpSelectedIndex = value;
                RaisePropertyChanged("DataGridAllowedIpSelectedIndex");
            }
        }

        private bool enableAllowedIpDelete;
        /// <summary>
        /// Both the delete and edit flags start false and are set independently of each other and
        /// of the selected index.
        /// </summary>
        public bool EnableAllowedIpDelete
        {
            get
            {
                return enableAllowedIpDelete;
            }
            set
            {
                enableAllowedIpDelete = value;
                RaisePropertyChanged("EnableAllowedIpDelete");
            }
        }

        private bool enableAllowedIpEdit;
        public bool EnableAllowedIpEdit
        {
            get
            {
                return enableAllowedIpEdit;
            }
            set
            {
                enableAllowedIpEdit = value;
                RaisePropertyChanged("EnableAllowedIpEdit");
            }
        }

        private string changeAllowedIpStatusTbContent;
        /// <summary>
        /// The label text and the button text are separate strings, both null at start; setting one
        /// does not change the other.
        /// </summary>
        public string ChangeAllowedIpStatusTbContent
        {
            get
            {
                return changeAllowedIpStatusTbContent;
            }
            set
            {
                changeAllowedIpStatusTbContent = value;
                RaisePropertyChanged("ChangeAllowedIpStatusTbContent");
            }
        }

        private string changeAllowedIpStatusButtonContent;
        public string ChangeAllowedIpStatusButtonContent
        {
            get
            {
                return changeAllowedIpStatusButtonContent;
            }
            set
            {
                changeAllowedIpStatusButtonContent = value;
                RaisePropertyChanged("ChangeAllowedIpStatusButtonContent");
            }
        }

        private bool allowedIpTableIsEnabled;
        /// <summary>
        /// Starts false; AllowedIpSupport and this flag are separate, so neither implies the other
        /// here.
        /// </summary>
        public bool AllowedIpTableIsEnabled
        {
            get
            {
                return allowedIpTableIsEnabled;
            }
            set
            {
                allowedIpTableIsEnabled = value;
                RaisePropertyChanged("AllowedIpTableIsEnabled");
            }
        }

        private Visibility visibilityStandalone;
        /// <summary>
        /// It has no initializer, so it starts as Visibility.Visible, the enum's zero value.
        /// Anything bound to it shows until code sets Hidden or Collapsed.
        /// </summary>
        public Visibility VisibilityStandalone
        {
            get
            {
                return visibilityStandalone;
            }
            set
            {
                visibilityStandalone = value;
                RaisePropertyChanged("VisibilityStandalone");
            }
        }

        private string deviceDateTimeContent;
        /// <summary>
        /// Plain text, null at start. Nothing here formats or parses a date, so the content is
        /// whatever string the caller builds.
        /// </summary>
        public string DeviceDateTimeContent
        {
            get
            {
                return deviceDateTimeContent;
            }
            set
            {
                deviceDateTimeContent = value;
                RaisePropertyChanged("DeviceDateTimeContent");
            }
        }

        private string deviceTimeZoneContent;
        public string DeviceTimeZoneContent
        {
            get
            {
                return deviceTimeZoneContent;
            }
            set
            {
                deviceTimeZoneContent = value;
                RaisePropertyChanged("DeviceTimeZoneContent");
            }
        }

        /// <summary>
        /// Read by name by the WinForms DataBinding of the date-time picker.
        /// </summary>
        private DateTime currentTimeValue = DateTime.Now;
        /// <summary>
        /// DateTime.Now is read once, when this object is created, and gives local time with Kind
        /// Local. The value does not advance by itself; it stays at that moment until assigned.
        /// </summary>
        public DateTime CurrentTimeValue
        {
            get
            {
                return currentTimeValue;
            }
            set
            {
                currentTimeValue = value;
                RaisePropertyChanged("CurrentTimeValue");
            }
        }

        /// <summary>
        /// Starts empty rather than null, since the text-changed handlers search it for spaces.
        /// </summary>
        private string currentPrimaryNtpText = string.Empty;
        public string CurrentPrimaryNtpText
        {
            get
            {
                return currentPrimaryNtpText;
            }
            // Accepts null. After a null assignment, the property no longer holds the empty string
            // it starts with.
            set
            {
                currentPrimaryNtpText = value;
                RaisePropertyChanged("CurrentPrimaryNtpText");
            }
        }

        private string currentSecondaryNtpText = string.Empty;
        /// <summary>
        /// Starts empty like the primary text, for the same reason.
        /// </summary>
        public string CurrentSecondaryNtpText
        {
            get
            {
                return currentSecondaryNtpText;
            }
            set
            {
                currentSecondaryNtpText = value;
                RaisePropertyChanged("CurrentSecondaryNtpText");
            }
        }

        private string stateNtpText;
        /// <summary>
        /// The NTP state and the NTP server state are separate strings, null until first set.
        /// </summary>
        public string StateNtpText
        {
            get
            {
                return stateNtpText;
            }
            set
            {
                stateNtpText = value;
                RaisePropertyChanged("StateNtpText");
            }
        }

        private string stateNtpServerText;
        public string StateNtpServerText
        {
            get
            {
                return stateNtpServerText;
            }
            set
            {
                stateNtpServerText = value;
                RaisePropertyChanged("StateNtpServerText");
            }
        }

        private bool enableNTP;
        /// <summary>
        /// EnableNTP and DisableNTP are independent fields, and both are false at construction.
        /// Setting one leaves the other unchanged, so both true or both false are possible states.
        /// </summary>
        public bool EnableNTP
        {
            get
            {
                return enableNTP;
            }
            set
            {
                enableNTP = value;
                RaisePropertyChanged("EnableNTP");
            }
        }

        private bool disableNTP;
        public bool DisableNTP
        {
            get
            {
                return disableNTP;
            }
            set
            {
                disableNTP = value;
                RaisePropertyChanged("DisableNTP");
            }
        }

        private bool nTPserverStateIsChecked;
        /// <summary>
        /// Both checked states start false, and they stay separate from the visibility of the
        /// controls that might show them.
        /// </summary>
        public bool NTPserverStateIsChecked
        {
            get
            {
                return nTPserverStateIsChecked;
            }
            set
            {
                nTPserverStateIsChecked = value;
                RaisePropertyChanged("NTPserverStateIsChecked");
            }
        }

        private bool nTPserverSyncStateIsChecked;
        public bool NTPserverSyncStateIsChecked
        {
            get
            {
                return nTPserverSyncStateIsChecked;
            }
            set
            {
                nTPserverSyncStateIsChecked = value;
                RaisePropertyChanged("NTPserverSyncStateIsChecked");
            }
        }

        /// <summary>
        /// The NTP-server, NTP-sync and FTP-password controls are hidden until the PLCConfigServer
        /// version reply shows that the device supports them.
        /// </summary>
        private Visibility nTPserverControlsVisibility = Visibility.Collapsed;
        public Visibility NTPserverControlsVisibility
        {
            get
            {
                return nTPserverControlsVisibility;
            }
            set
            {
                nTPserverControlsVisibility = value;
                RaisePropertyChanged("NTPserverControlsVisibility");
            }
        }

        private Visibility nTPsyncControlsVisibility = Visibility.Collapsed;
        public Visibility NTPsyncControlsVisibility
        {
            get
            {
                return nTPsyncControlsVisibility;
            }
            set
            {
                nTPsyncControlsVisibility = value;
                RaisePropertyChanged("NTPsyncControlsVisibility");
            }
        }

        private ObservableCollection<ApplicationStatus> appStateData;
        /// <summary>
        /// Null until assigned; the setter replaces the whole collection and raises AppStateData.
        /// </summary>
        public ObservableCollection<ApplicationStatus> AppStateData
        {
            get
            {
                return appStateData;
            }
            set
            {
                appStateData = value;
                RaisePropertyChanged("AppStateData");
            }
        }

        private bool rsyslogEnable;
        /// <summary>
        /// Starts false; the rule flags below are kept whatever this flag holds.
        /// </summary>
        public bool RsyslogEnable
        {
            get
            {
                return rsyslogEnable;
            }
            set
            {
                rsyslogEnable = value;
                RaisePropertyChanged("RsyslogEnable");
            }
        }

        private ObservableCollection<RsyslogIpSettings> rsyslogNetworkSettings;
        /// <summary>
        /// Null until assigned, unlike the allowed-IP grid source, which starts as an empty
        /// collection.
        /// </summary>
        public ObservableCollection<RsyslogIpSettings> RsyslogNetworkSettings
        {
            get
            {
                return rsyslogNetworkSettings;
            }
            set
            {
                rsyslogNetworkSettings = value;
                RaisePropertyChanged("RsyslogNetworkSettings");
            }
        }

        private bool rsyslogAllRules;
        /// <summary>
        /// Separate from the eleven per-category flags that follow. Setting it neither sets nor
        /// clears them, so all rules on and some categories off can be held together.
        /// </summary>
        public bool RsyslogAllRules
        {
            get
            {
                return rsyslogAllRules;
            }
            set
            {
                rsyslogAllRules = value;
                RaisePropertyChanged("RsyslogAllRules");
            }
        }

        private bool rsyslogApplicationSoftwareErrorsBool;
        public bool RsyslogApplicationSoftwareErrorsBool
        {
            get
            {
                return rsyslogApplicationSoftwareErrorsBool;
            }
            set
            {
                rsyslogApplicationSoftwareErrorsBool = value;
                RaisePropertyChanged("RsyslogApplicationSoftwareErrorsBool");
            }
        }

        private bool rsyslogAuthorizationBool;
        public bool RsyslogAuthorizationBool
        {
            get
            {
                return rsyslogAuthorizationBool;
            }
            set
            {
                rsyslogAuthorizationBool = value;
                RaisePropertyChanged("RsyslogAuthorizationBool");
            }
        }

        private bool rsyslogPreferredAuthorizationBool;
        public bool RsyslogPreferredAuthorizationBool
        {
            get
            {
                return rsyslogPreferredAuthorizationBool;
            }
            set
            {
                rsyslogPreferredAuthorizationBool = value;
                RaisePropertyChanged("RsyslogPreferredAuthorizationBool");
            }
        }

        private bool rsyslogLogFtpBool;
        public bool RsyslogLogFtpBool
        {
            get
            {
                return rsyslogLogFtpBool;
            }
            set
            {
                rsyslogLogFtpBool = value;
                RaisePropertyChanged("RsyslogLogFtpBool");
            }
        }

        private bool rsyslogEthBool;
        public bool RsyslogEthBool
        {
            get
            {
                return rsyslogEthBool;
            }
            set
            {
                rsyslogEthBool = value;
                RaisePropertyChanged("RsyslogEthBool");
            }
        }

        private bool rsyslogPlcBool;
        public bool RsyslogPlcBool
        {
            get
            {
                return rsyslogPlcBool;
            }
            set
            {
                rsyslogPlcBool = value;
                RaisePropertyChanged("RsyslogPlcBool");
            }
        }

        private bool rsyslogIsagrafBool;
        public bool RsyslogIsagrafBool
        {
            get
            {
                return rsyslogIsagrafBool;
            }
            set
            {
                rsyslogIsagrafBool = value;
                RaisePropertyChanged("RsyslogIsagrafBool");
            }
        }

        private bool rsyslogDaemonBool;
        public bool RsyslogDaemonBool
        {
            get
            {
                return rsyslogDaemonBool;
            }
            set
            {
                rsyslogDaemonBool = value;
                RaisePropertyChanged("RsyslogDaemonBool");
            }
        }

        private bool rsyslogChronyBool;
        public bool RsyslogChronyBool
        {
            get
            {
                return rsyslogChronyBool;
            }
            set
            {
                rsyslogChronyBool = value;
                RaisePropertyChanged("RsyslogChronyBool");
            }
        }

        private bool rsyslogSdcardBool;
        public bool RsyslogSdcardBool
        {
            get
            {
                return rsyslogSdcardBool;
            }
            set
            {
                rsyslogSdcardBool = value;
                RaisePropertyChanged("RsyslogSdcardBool");
            }
        }

        private bool rsyslogUpdateBool;
        public bool RsyslogUpdateBool
        {
            get
            {
                return rsyslogUpdateBool;
            }
            set
            {
                rsyslogUpdateBool = value;
                RaisePropertyChanged("RsyslogUpdateBool");
            }
        }

        private string envLogRuleContent;
        /// <summary>
        /// Null until set; no rule text is built or checked here.
        /// </summary>
        public string EnvLogRuleContent
        {
            get
            {
                return envLogRuleContent;
            }
            set
            {
                envLogRuleContent = value;
                RaisePropertyChanged("EnvLogRuleContent");
            }
        }

        private string rsyslogState;
        public string RsyslogState
        {
            get
            {
                return rsyslogState;
            }
            set
            {
                rsyslogState = value;
                RaisePropertyChanged("RsyslogState");
            }
        }

        private string rsyslogStateContentButton;
        public string RsyslogStateContentButton
        {
            get
            {
                return rsyslogStateContentButton;
            }
            set
            {
                rsyslogStateContentButton = value;
                RaisePropertyChanged("RsyslogStateContentButton");
            }
        }

        private ObservableCollection<UserApplicationIsagrafMessages> isagrafMessages;
        /// <summary>
        /// Null until assigned; changes made in place are reported by the collection, not by this
        /// property.
        /// </summary>
        public ObservableCollection<UserApplicationIsagrafMessages> IsagrafMessages
        {
            get
            {
                return isagrafMessages;
            }
            set
            {
                isagrafMessages = value;
                RaisePropertyChanged("IsagrafMessages");
            }
        }

        /// <summary>
        /// Starts visible; the window collapses it at construction for devices other than CPU503
        /// and CPU504.
        /// </summary>
        private Visibility encryptionTabVisibility;
        public Visibility EncryptionTabVisibility
        {
            get
            {
                return encryptionTabVisibility;
            }
            set
            {
                encryptionTabVisibility = value;
                RaisePropertyChanged("EncryptionTabVisibility");
            }
        }

        private string certTimeBeforeText;
        /// <summary>
        /// Kept as text rather than DateTime, so no parsing or time zone handling happens in this
        /// class; the caller decides the format.
        /// </summary>
        public string CertTimeBeforeText
        {
            get
            {
                return certTimeBeforeText;
            }
            set
            {
                certTimeBeforeText = value;
                RaisePropertyChanged("CertTimeBeforeText");
            }
        }

        private string certTimeAfterText;
        public string CertTimeAfterText
        {
            get
            {
                return certTimeAfterText;
            }
            set
            {
                certTimeAfterText = value;
                RaisePropertyChanged("CertTimeAfterText");
            }
        }

        private string commonNameText;
        /// <summary>
        /// The common name and the organization name are null at start and independent strings.
        /// </summary>
        public string CommonNameText
        {
            get
            {
                return commonNameText;
            }
            set
            {
                commonNameText = value;
                RaisePropertyChanged("CommonNameText");
            }
        }

        private string organizationNameText;
        public string OrganizationNameText
        {
            get
            {
                return organizationNameText;
            }
            set
            {
                organizationNameText = value;
                RaisePropertyChanged("OrganizationNameText");
            }
        }

        /// <summary>
        /// Starts empty rather than null, since applying the settings trims it.
        /// </summary>
        private string certFilenameText = string.Empty;
        public string CertFilenameText
        {
            get
            {
                return certFilenameText;
            }
            set
            {
                certFilenameText = value;
                RaisePropertyChanged("CertFilenameText");
            }
        }

        private string keyFilenameText = string.Empty;
        /// <summary>
        /// Starts empty for the same reason as the certificate file name.
        /// </summary>
        public string KeyFilenameText
        {
            get
            {
                return keyFilenameText;
            }
            set
            {
                keyFilenameText = value;
                RaisePropertyChanged("KeyFilenameText");
            }
        }

        private bool certFilenameEnable;
        /// <summary>
        /// This flag and the other encryption-tab enable flags below start false. Each one changes
        /// only when assigned.
        /// </summary>
        public bool CertFilenameEnable
        {
            get
            {
                return certFilenameEnable;
            }
            set
            {
                certFilenameEnable = value;
                RaisePropertyChanged("CertFilenameEnable");
            }
        }

        private bool keyFilenameEnable;
        public bool KeyFilenameEnable
        {
            get
            {
                return keyFilenameEnable;
            }
            set
            {
                keyFilenameEnable = value;
                RaisePropertyChanged("KeyFilenameEnable");
            }
        }

        private bool getEncryptSettingsEnable;
        public bool GetEncryptSettingsEnable
        {
            get
            {
                return getEncryptSettingsEnable;
            }
            set
            {
                getEncryptSettingsEnable = value;
                RaisePropertyChanged("GetEncryptSettingsEnable");
            }
        }

        private bool deleteEncryptSettingsEnable;
        public bool DeleteEncryptSettingsEnable
        {
            get
            {
                return deleteEncryptSettingsEnable;
            }
            set
            {
                deleteEncryptSettingsEnable = value;
                RaisePropertyChanged("DeleteEncryptSettingsEnable");
            }
        }

        private bool setEncryptSettingsEnable;
        public bool SetEncryptSettingsEnable
        {
            get
            {
                return setEncryptSettingsEnable;
            }
            set
            {
                setEncryptSettingsEnable = value;
                RaisePropertyChanged("SetEncryptSettingsEnable");
            }
        }

        private bool generateKeyForEncryptEnable;
        public bool GenerateKeyForEncryptEnable
        {
            get
            {
                return generateKeyForEncryptEnable;
            }
            set
            {
                generateKeyForEncryptEnable = value;
                RaisePropertyChanged("GenerateKeyForEncryptEnable");
            }
        }

        private bool moveEncryptSettingsEnable;
        public bool MoveEncryptSettingsEnable
        {
            get
            {
                return moveEncryptSettingsEnable;
            }
            set
            {
                moveEncryptSettingsEnable = value;
                RaisePropertyChanged("MoveEncryptSettingsEnable");
            }
        }

        private bool idModuleCanEnable;
        /// <summary>
        /// Starts false, like the other enable flags.
        /// </summary>
        public bool IdModuleCanEnable
        {
            get
            {
                return idModuleCanEnable;
            }
            set
            {
                idModuleCanEnable = value;
                RaisePropertyChanged("IdModuleCanEnable");
            }
        }

        private List<string> bootloaderMode;
        /// <summary>
        /// A plain List, not an ObservableCollection. Adding or removing items in place raises
        /// nothing, so a binding sees new content only when a different list is assigned here. It
        /// starts null.
        /// </summary>
        public List<string> BootloaderMode
        {
            get
            {
                return bootloaderMode;
            }
            set
            {
                bootloaderMode = value;
                RaisePropertyChanged("BootloaderMode");
            }
        }

        /// <summary>
        /// Starts visible; the window collapses it at construction when the device has no password
        /// check or is a simulator.
        /// </summary>
        private Visibility authSettingsTabVisibility;
        public Visibility AuthSettingsTabVisibility
        {
            get
            {
                return authSettingsTabVisibility;
            }
            set
            {
                authSettingsTabVisibility = value;
                RaisePropertyChanged("AuthSettingsTabVisibility");
            }
        }

        private bool enableSetPassword;
        /// <summary>
        /// The device and FTP password flags start false and are set separately.
        /// FTPpasswordControlsVisibility is a third independent value.
        /// </summary>
        public bool EnableSetPassword
        {
            get
            {
                return enableSetPassword;
            }
            set
            {
                enableSetPassword = value;
                RaisePropertyChanged("EnableSetPassword");
            }
        }

        private bool enableSetPasswordFTP;
        public bool EnableSetPasswordFTP
        {
            get
            {
                return enableSetPasswordFTP;
            }
            set
            {
                enableSetPasswordFTP = value;
                RaisePropertyChanged("EnableSetPasswordFTP");
            }
        }

        private Visibility fTPpasswordControlsVisibility = Visibility.Collapsed;
        public Visibility FTPpasswordControlsVisibility
        {
            get
            {
                return fTPpasswordControlsVisibility;
            }
            set
            {
                fTPpasswordControlsVisibility = value;
                RaisePropertyChanged("FTPpasswordControlsVisibility");
            }
        }

        private bool maskIps;
        /// <summary>
        /// MaskIps and EnableMaskIps are separate flags, both false at start. MaskIpsBoxVisibility
        /// is tracked apart from either.
        /// </summary>
        public bool MaskIps
        {
            get
            {
                return maskIps;
            }
            set
            {
                maskIps = value;
                RaisePropertyChanged("MaskIps");
            }
        }

        private bool enableMaskIps;
        public bool EnableMaskIps
        {
            get
            {
                return enableMaskIps;
            }
            set
            {
                enableMaskIps = value;
                RaisePropertyChanged("EnableMaskIps");
            }
        }

        /// <summary>
        /// Hidden until the PLCConfigServer version reply shows that the device can mask IP
        /// addresses.
        /// </summary>
        private Visibility maskIpsBoxVisibility = Visibility.Collapsed;
        public Visibility MaskIpsBoxVisibility
        {
            get
            {
                return maskIpsBoxVisibility;
            }
            set
            {
                maskIpsBoxVisibility = value;
                RaisePropertyChanged("MaskIpsBoxVisibility");
            }
        }

        /// <summary>
        /// Empties the four special-interface combo sources in place rather than replacing them, so
        /// the collections the combos are bound to are the ones refilled afterwards. The uplink and
        /// powerlink lists keep at index 0 the entry for no interface, "eth_" as "set specials" sends it.
        /// </summary>
        public void ClearCombosItemsSources()
        {
            // The method reads the collections through their properties, so it clears whatever
            // collection a setter last assigned. Each Clear on an ObservableCollection raises a
            // Reset CollectionChanged.
            InterfaceIP.Clear();
            InterfaceDatalinkIP.Clear();
            InterfaceUplinkIP.Clear();
            // The placeholder is added straight after Clear, so it sits at index 0. Calling the
            // method twice still leaves one placeholder, not two, because the second Clear removes
            // the first.
            InterfaceUplinkIP.Add(new ComboboxItem {Text = NO_INTERFACE_TEXT, Value = NO_INTERFACE_VALUE});
            InterfacePowerlinkIP.Clear();
            // Each list gets its own new ComboboxItem, so the uplink and powerlink lists never
            // share one entry object.
            InterfacePowerlinkIP.Add(new ComboboxItem {Text = NO_INTERFACE_TEXT, Value = NO_INTERFACE_VALUE});
        }

        #region INotifyPropertyChanged
        /// <summary>
        /// Null while nothing is subscribed; RaisePropertyChanged handles that case.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Public, so other code can raise a change for any name without going through a setter. A
        /// name that matches no property updates nothing, and a null or empty name is taken by WPF
        /// bindings to mean all properties changed.
        /// </summary>
        public void RaisePropertyChanged(string propertyName)
        {
            // The ?. reads the delegate once, so with no subscribers the call does nothing and
            // does not throw. Handlers run synchronously on the calling thread before the setter
            // returns.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion
    }
}
