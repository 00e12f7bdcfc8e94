/*
 * Holds the main window's bindable state: the interface list and selected index, the enable flags
 * for its controls, two button captions and the buttons' vertical alignment. Each property setter
 * stores its value and raises PropertyChanged with the property's name, so a bound view refreshes
 * on every assignment. MainWindowGroupEnabled switches all the enable flags at once and leaves the
 * list, index, captions and alignment as they are.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;

namespace fallover
{
    public class BindingMainWindow : INotifyPropertyChanged
    {
        /// <summary>
        /// A private auto-property used as the backing store. It starts as an empty list, so
        /// ListInterfaces reads as empty rather than null until something assigns null.
        /// </summary>
        private List<string> listInterfaces { get; set; } = new List<string>();
        /// <summary>
        /// Only assigning a new list raises a notification. Adding to or removing from the current
        /// list does not, because List&lt;T&gt; has no change events and this setter is the only
        /// place the event is raised.
        /// </summary>
        public List<string> ListInterfaces
        {
            get
            {
                return listInterfaces;
            }
            set
            {
                listInterfaces = value;
                RaisePropertyChanged("ListInterfaces");
            }
        }

        /// <summary>
        /// Defaults to 0, and the class never checks it against the length of ListInterfaces.
        /// </summary>
        private int selectedIndexInterfaces;
        public int SelectedIndexInterfaces 
        {
            get 
            {
                return selectedIndexInterfaces;
            }
            set
            {
                selectedIndexInterfaces = value;
                RaisePropertyChanged("SelectedIndexInterfaces");
            }
        }

        /// <summary>
        /// Like every enable flag except EnableTableClick, this starts false, so the matching
        /// control stays disabled until MainWindowGroupEnabled(true) or a direct assignment.
        /// </summary>
        private bool enableSearchDevice;
        public bool EnableSearchDevice
        {
            get
            {
                return enableSearchDevice;
            }
            set
            {
                enableSearchDevice = value;
                RaisePropertyChanged("EnableSearchDevice");
            }
        }

        private bool enableSearchIP;
        public bool EnableSearchIP
        {
            get
            {
                return enableSearchIP;
            }
            set
            {
                enableSearchIP = value;
                RaisePropertyChanged("EnableSearchIP");
            }
        }

        private bool enableSettings;
        public bool EnableSettings
        {
            get
            {
                return enableSettings;
            }
            set
            {
                enableSettings = value;
                RaisePropertyChanged("EnableSettings");
            }
        }

        private bool enableBlink;
        public bool EnableBlink
        {
            get
            {
                return enableBlink;
            }
            set
            {
                enableBlink = value;
                RaisePropertyChanged("EnableBlink");
            }
        }

        /// <summary>
        /// This field and enableUpdateFTP are each declared next to the other's property. Each FTP
        /// property still reads and writes the field named after it.
        /// </summary>
        private bool enableFolderFTP;
        public bool EnableUpdateFTP
        {
            get
            {
                return enableUpdateFTP;
            }
            set
            {
                enableUpdateFTP = value;
                RaisePropertyChanged("EnableUpdateFTP");
            }
        }

        private bool enableUpdateFTP;
        public bool EnableFolderFTP
        {
            get
            {
                return enableFolderFTP;
            }
            set
            {
                enableFolderFTP = value;
                RaisePropertyChanged("EnableFolderFTP");
            }
        }

        private bool enableDiagnostic;
        public bool EnableDiagnostic
        {
            get
            {
                return enableDiagnostic;
            }
            set
            {
                enableDiagnostic = value;
                RaisePropertyChanged("EnableDiagnostic");
            }
        }

        private bool enableInterfaces;
        public bool EnableInterfaces
        {
            get
            {
                return enableInterfaces;
            }
            set
            {
                enableInterfaces = value;
                RaisePropertyChanged("EnableInterfaces");
            }
        }

        /// <summary>
        /// Null until assigned, because the class sets no default caption.
        /// </summary>
        private string contentSearchButton;
        public string ContentSearchButton
        {
            get
            {
                return contentSearchButton;
            }
            set
            {
                contentSearchButton = value;
                RaisePropertyChanged("ContentSearchButton");
            }
        }

        private string contentBlinkButton;
        public string ContentBlinkButton
        {
            get
            {
                return contentBlinkButton;
            }
            set
            {
                contentBlinkButton = value;
                RaisePropertyChanged("ContentBlinkButton");
            }
        }

        /// <summary>
        /// The only enable flag that starts true, so table clicks work before any call to
        /// MainWindowGroupEnabled.
        /// </summary>
        private bool enableTableClick = true;
        public bool EnableTableClick
        {
            get
            {
                return enableTableClick;
            }
            set
            {
                enableTableClick = value;
                RaisePropertyChanged("EnableTableClick");
            }
        }

        VerticalAlignment verticalAlignment = VerticalAlignment.Center;
        public VerticalAlignment ButtonsVerticalAlignment
        {
            get
            {
                return verticalAlignment;
            }
            set
            {
                verticalAlignment = value;
                RaisePropertyChanged("ButtonsVerticalAlignment");
            }
        }

        /// <summary>
        /// Sets nine enable flags to the same value, and each raises its own PropertyChanged, so a
        /// bound view gets nine notifications per call. For example, MainWindowGroupEnabled(false)
        /// leaves every flag false, including EnableTableClick, which started true.
        /// </summary>
        public void MainWindowGroupEnabled(bool isEnabled)
        {
            EnableTableClick = isEnabled;
            EnableInterfaces = isEnabled;
            
            EnableSearchDevice = isEnabled;
            EnableSearchIP = isEnabled;
            EnableBlink = isEnabled;
            
            EnableSettings = isEnabled;
            EnableFolderFTP = isEnabled;
            EnableDiagnostic = isEnabled;
            EnableUpdateFTP = isEnabled;
        }

        #region INotifyPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Passes the name unchanged, so it must match a property name exactly for a binding to
        /// refresh. With no subscribers, the null-conditional call does nothing.
        /// </summary>
        public void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion
    }
}
