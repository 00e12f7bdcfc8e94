using System.Net;
using System.Windows;
using MK500IODevices;

namespace fallover
{
    public partial class AllowedIpForm : Window
    {
        /// <summary>
        /// An allowed address as entered in the dialog. Check is set only when OK accepted the
        /// values.
        /// </summary>
        public class AllowedIpElement
        {
            public bool Check { get; set; }
            public string AllowedIP { get; set; }
            /// <summary>
            /// Dotted form, e.g. "255.255.255.0".
            /// </summary>
            public string Mask { get; set; }
            /// <summary>
            /// The interface alias as listed in the combo, e.g. "All".
            /// </summary>
            public string Interface { get; set; }
            public bool Status { get; set; }
        }

        /// <summary>
        /// Exists from construction, so it can be read after ShowDialog however the dialog was
        /// closed.
        /// </summary>
        public AllowedIpElement elementAllowedIp { get; } = new AllowedIpElement();

        private readonly Functions functions = new Functions();

        public AllowedIpForm()
        {
            InitializeComponent();
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            IpAddressNetwork.Focus();
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            var address = IpAddressNetwork.IpAddress?.Trim() ?? string.Empty;
            var mask = MaskNetwork.Text?.Trim() ?? string.Empty;

            if (!functions.isIpAcceptible(address, out _))
            {
                ShowError("Недопустимый IP-адрес: \"" + address + "\"");
                IpAddressNetwork.Focus();
                return;
            }

            if (!functions.isIpMaskAcceptible(mask, out _))
            {
                ShowError("Недопустимая маска подсети: \"" + mask + "\"");
                MaskNetwork.Focus();
                return;
            }

            if (!(AllowedIpInterfaceCmbx.SelectedItem is string selectedInterface))
            {
                ShowError("Следует выбрать интерфейс!");
                AllowedIpInterfaceCmbx.Focus();
                return;
            }

            elementAllowedIp.AllowedIP = IPAddress.Parse(address).ToString();
            elementAllowedIp.Mask = IPAddress.Parse(mask).ToString();
            elementAllowedIp.Interface = selectedInterface;
            elementAllowedIp.Status = TurnOnAllowedIp.IsChecked == true;
            elementAllowedIp.Check = true;
            DialogResult = true;
        }

        private static void ShowError(string message)
        {
            MessageBox.Show(message, "Внимание!", MessageBoxButton.OK, MessageBoxImage.Hand);
        }
    }
}
