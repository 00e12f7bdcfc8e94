/*
 * Holds one network interface's editable addresses and the flags that enable or hide its fields in
 * a bound view. The two IP properties and every flag raise PropertyChanged on each assignment,
 * while the name, mask, gateway, MAC and tag properties are plain auto-properties that raise
 * nothing. Two chains link the flags: InterfaceIsOff drives the five field-enable flags, and
 * GotSpecialIp or GotSpecialDatalink drive GotSpecial, which in turn drives EnableInterfaceOff.
 */
using System.ComponentModel;
using System.Windows;

namespace fallover
{
    public class InterfacesSettings : INotifyPropertyChanged
    {
        public string Name { get; set; }
        public string TagName { get; set; }

        private string iP_Primary;
        public string IP_Primary
        {
            get
            {
                return iP_Primary;
            }
            set
            {
                iP_Primary = value;
                RaisePropertyChanged("IP_Primary");
            }
        }

        private string iP_Secondary;
        public string IP_Secondary
        {
            get
            {
                return iP_Secondary;
            }
            set
            {
                iP_Secondary = value;
                RaisePropertyChanged("IP_Secondary");
            }
        }
        /// <summary>
        /// These are plain auto-properties, so changing them from code raises no PropertyChanged
        /// and a bound view is not told of the new value.
        /// </summary>
        public string MaskSubnet { get; set; }
        public string IP_Gateway { get; set; }
        public string MAC_Address { get; set; }

        /// <summary>
        /// Only stores and notifies; it changes neither EnableIpGateway nor any other flag.
        /// </summary>
        private bool useGateway;
        public bool UseGateway
        {
            get
            {
                return useGateway;
            }
            set
            {
                useGateway = value;
                RaisePropertyChanged("UseGateway");
            }
        }

        bool enableIpGateway;
        public bool EnableIpGateway
        {
            get
            {
                return enableIpGateway;
            }
            set
            {
                enableIpGateway = value;
                RaisePropertyChanged("EnableIpGateway");
            }
        }

        bool enableIpPrim;
        public bool EnableIpPrim
        {
            get
            {
                return enableIpPrim;
            }
            set
            {
                enableIpPrim = value;
                RaisePropertyChanged("EnableIpPrim");
            }
        }

        bool enableIpSec;
        public bool EnableIpSec
        {
            get
            {
                return enableIpSec;
            }
            set
            {
                enableIpSec = value;
                RaisePropertyChanged("EnableIpSec");
            }
        }

        bool enableSubnetMask;
        public bool EnableSubnetMask
        {
            get
            {
                return enableSubnetMask;
            }
            set
            {
                enableSubnetMask = value;
                RaisePropertyChanged("EnableSubnetMask");
            }
        }

        bool enableUseGatewayBox;
        public bool EnableUseGatewayBox
        {
            get
            {
                return enableUseGatewayBox;
            }
            set
            {
                enableUseGatewayBox = value;
                RaisePropertyChanged("EnableUseGatewayBox");
            }
        }

        /// <summary>
        /// Setting this true disables the five address-field flags through
        /// InterfaceFieldsEnabled(false), and setting it false enables them. Their five
        /// notifications fire before InterfaceIsOff's own.
        /// </summary>
        bool interfaceIsOff;
        public bool InterfaceIsOff
        {
            get
            {
                return interfaceIsOff;
            }
            set
            {
                interfaceIsOff = value;
                InterfaceFieldsEnabled(!interfaceIsOff);
                RaisePropertyChanged("InterfaceIsOff");
            }
        }

        /// <summary>
        /// Only stores and notifies; the address-field flags are left unchanged.
        /// </summary>
        bool useDHCP;
        public bool UseDHCP
        {
            get
            {
                return useDHCP;
            }
            set
            {
                useDHCP = value;
                RaisePropertyChanged("UseDHCP");
            }
        }

        public string TagGateway { get; set; }

        /// <summary>
        /// Each special flag stores itself and then recomputes GotSpecial as the OR of both. For
        /// example, GotSpecialIp true with GotSpecialDatalink false gives GotSpecial true and
        /// EnableInterfaceOff false. Clearing GotSpecialIp then gives GotSpecial false and
        /// EnableInterfaceOff true.
        /// </summary>
        bool gotSpecialIp;
        public bool GotSpecialIp
        {
            get
            {
                return gotSpecialIp;
            }
            set
            {
                gotSpecialIp = value;
                
                // The getters read the field just stored, so the OR uses the new value.
                // GotSpecial's notifications fire before GotSpecialIp's.
                GotSpecial= GotSpecialIp||GotSpecialDatalink;
                RaisePropertyChanged("GotSpecialIp");
            }
        }

        bool gotSpecialDatalink;
        public bool GotSpecialDatalink
        {
            get
            {
                return gotSpecialDatalink;
            }
            set
            {
                gotSpecialDatalink = value;
                
                GotSpecial= GotSpecialIp||GotSpecialDatalink;
                RaisePropertyChanged("GotSpecialDatalink");
            }
        }

        /// <summary>
        /// Assigning this directly skips the OR, and the next assignment to either special flag
        /// replaces the value.
        /// </summary>
        bool gotSpecial;
        public bool GotSpecial
        {
            get
            {
                return gotSpecial;
            }
            set
            {
                gotSpecial = value;
                EnableInterfaceOff = !gotSpecial;
                RaisePropertyChanged("GotSpecial");
            }
        }

        /// <summary>
        /// Starts false and is derived only when GotSpecial is assigned, so until then it does not
        /// follow GotSpecial's initial false.
        /// </summary>
        bool enableInterfaceOff;
        public bool EnableInterfaceOff
        {
            get
            {
                return enableInterfaceOff;
            }
            set
            {
                enableInterfaceOff = value;
                RaisePropertyChanged("EnableInterfaceOff");
            }
        }

        /// <summary>
        /// Starts collapsed, and nothing in this class changes it.
        /// </summary>
        Visibility interfaceOffVisibility = Visibility.Collapsed;
        public Visibility InterfaceOffVisibility
        {
            get
            {
                return interfaceOffVisibility;
            }
            set
            {
                interfaceOffVisibility = value;
                RaisePropertyChanged("InterfaceOffVisibility");
            }
        }

        /// <summary>
        /// Sets the primary, secondary, mask, gateway and use-gateway flags together. It does not
        /// touch EnableInterfaceOff or InterfaceIsOff.
        /// </summary>
        public void InterfaceFieldsEnabled(bool fieldsEnabled)
        {
            EnableIpPrim = fieldsEnabled;
            EnableIpSec = fieldsEnabled;
            EnableSubnetMask = fieldsEnabled;
            EnableIpGateway = fieldsEnabled;
            EnableUseGatewayBox = fieldsEnabled;
        }

        #region INotifyPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// With no subscribers the call is a no-op. The name must match the property exactly for
        /// bindings to update.
        /// </summary>
        public void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion
    }
}
