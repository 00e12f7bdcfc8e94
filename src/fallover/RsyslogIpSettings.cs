/*
 * Holds one settings row for a bound view: an index, an address and a port kept as strings, a
 * status text and two check flags. Every property raises PropertyChanged with its own name on each
 * assignment, even when the value is unchanged, and none of them validates or parses its value.
 */
using System.ComponentModel;

namespace fallover
{
    public class RsyslogIpSettings : INotifyPropertyChanged
    {
        private int index;
        public int Index
        {
            get
            {
                return index;
            }
            set
            {
                index = value;
                RaisePropertyChanged("Index");
            }
        }

        private bool checkIP;
        public bool CheckIP
        {
            get
            {
                return checkIP;
            }
            set
            {
                checkIP = value;
                RaisePropertyChanged("CheckIP");
            }
        }

        private string addressIP;
        public string AddressIP
        {
            get
            {
                return addressIP;
            }
            set
            {
                addressIP = value;
                RaisePropertyChanged("AddressIP");
            }
        }

        /// <summary>
        /// Kept as a string and never parsed here, so an empty or non-numeric port is stored as
        /// given.
        /// </summary>
        private string portIP;
        public string PortIP
        {
            get
            {
                return portIP;
            }
            set
            {
                portIP = value;
                RaisePropertyChanged("PortIP");
            }
        }

        /// <summary>
        /// Null until assigned; the class never derives it from the other properties.
        /// </summary>
        private string statusIP;
        public string StatusIP
        {
            get
            {
                return statusIP;
            }
            set
            {
                statusIP = value;
                RaisePropertyChanged("StatusIP");
            }
        }

        private bool checkCPU;
        public bool CheckCPU
        {
            get
            {
                return checkCPU;
            }
            set
            {
                checkCPU = value;
                RaisePropertyChanged("CheckCPU");
            }
        }

        #region INotifyPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Does nothing when no handler is attached. A misspelled name would leave the bound value
        /// stale.
        /// </summary>
        public void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion
    }
}
