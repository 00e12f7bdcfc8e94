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
        /// True only for an address written as four dot-separated numbers.
        /// </summary>
        public bool ValidateIPv4(string text)
        {
            return !string.IsNullOrEmpty(text) && text.Split('.').Length == 4 && IPAddress.TryParse(text, out _);
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            if (!ValidateIPv4(IpAddressText.IpAddress))
            {
                MessageBox.Show("Недопустимый IP-адрес: \"" + IpAddressText.IpAddress + "\"", "Внимание!",
                    MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }

            IP = IPAddress.Parse(IpAddressText.IpAddress);
            DialogResult = true;
        }
    }
}
