using System.Net;
using System.Windows;
using System.Windows.Interop;

namespace fallover
{
    public partial class IpAddressForm : Window
    {
        /// <summary>
        /// The address accepted with OK. Stays null when the dialog is cancelled or closed.
        /// </summary>
        public IPAddress IP { get; private set; }

        public IpAddressForm()
        {
            InitializeComponent();
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            IpAddressText.Focus();
        }

        /// <summary>
        /// Makes the WinForms form the owner of this WPF dialog, so the dialog stays above that
        /// form.
        /// </summary>
        public void SetOwner(System.Windows.Forms.Form ownerForm)
        {
            var windowInteropHelper = new WindowInteropHelper(this);
            windowInteropHelper.Owner = ownerForm.Handle;
        }

        /// <summary>
        /// True only for four dot-separated decimal octets of one to three digits, each 0-255.
        /// Shorthand such as "10.1" and signs or spaces are rejected.
        /// </summary>
        public bool ValidateIPv4(string text)
        {
            return TryParseOctets(text, out _);
        }

        private static bool TryParseOctets(string text, out byte[] octets)
        {
            octets = new byte[4];
            if (string.IsNullOrEmpty(text))
            {
                return false;
            }

            var parts = text.Split('.');
            if (parts.Length != 4)
            {
                return false;
            }

            for (var index = 0; index < 4; index++)
            {
                var part = parts[index];
                if (part.Length == 0 || part.Length > 3)
                {
                    return false;
                }

                var value = 0;
                foreach (var symbol in part)
                {
                    if (symbol < '0' || symbol > '9')
                    {
                        return false;
                    }

                    value = value * 10 + (symbol - '0');
                }

                if (value > 255)
                {
                    return false;
                }

                octets[index] = (byte) value;
            }

            return true;
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            IpAddressText.IpAddress = IpAddressText.IpAddress?.Trim();
            // Built from the decimal octets, so a leading zero is not read as octal as
            // IPAddress.Parse would.
            if (!TryParseOctets(IpAddressText.IpAddress, out var octets))
            {
                MessageBox.Show("Недопустимый IP-адрес: \"" + IpAddressText.IpAddress + "\"", "Внимание!",
                    MessageBoxButton.OK, MessageBoxImage.Hand);
                IpAddressText.Focus();
                return;
            }

            IP = new IPAddress(octets);
            DialogResult = true;
        }
    }
}
