using System.Net;
using System.Windows;
using MK500IODevices;

namespace fallover
{
    public partial class StaticRouteForm : Window
    {
        /// <summary>
        /// A static route as entered in the dialog. Check is set only when OK accepted the values.
        /// </summary>
        public class RouteElement
        {
            public bool Check { get; set; }
            public string NetworkIP { get; set; }
            /// <summary>
            /// Dotted form, e.g. "255.255.255.0", as the route table shows it.
            /// </summary>
            public string Mask { get; set; }
            public string GatewayIP { get; set; }
        }

        /// <summary>
        /// Exists from construction. To edit a route, the caller fills it before ShowDialog and the
        /// dialog shows those values when loaded.
        /// </summary>
        public RouteElement elementRoute { get; } = new RouteElement();

        private readonly Functions functions = new Functions();

        public StaticRouteForm()
        {
            InitializeComponent();
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
        }

        private void StaticRouteForm_Loaded(object sender, RoutedEventArgs e)
        {
            IpAddressNetwork.IpAddress = elementRoute.NetworkIP;
            MaskNetwork.Text = elementRoute.Mask;
            IpAddressGateway.IpAddress = elementRoute.GatewayIP;
            IpAddressNetwork.Focus();
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            var network = IpAddressNetwork.IpAddress?.Trim() ?? string.Empty;
            var mask = MaskNetwork.Text?.Trim() ?? string.Empty;
            var gateway = IpAddressGateway.IpAddress?.Trim() ?? string.Empty;

            if (!functions.isIpAcceptible(network, out _))
            {
                ShowError("Недопустимый адрес подсети: \"" + network + "\"");
                IpAddressNetwork.Focus();
                return;
            }

            if (!functions.isIpMaskAcceptible(mask, out _))
            {
                ShowError("Недопустимая маска подсети: \"" + mask + "\"");
                MaskNetwork.Focus();
                return;
            }

            if (!functions.isIpAcceptible(gateway, out _))
            {
                ShowError("Недопустимый адрес шлюза: \"" + gateway + "\"");
                IpAddressGateway.Focus();
                return;
            }

            elementRoute.NetworkIP = IPAddress.Parse(network).ToString();
            elementRoute.Mask = IPAddress.Parse(mask).ToString();
            elementRoute.GatewayIP = IPAddress.Parse(gateway).ToString();
            elementRoute.Check = true;
            DialogResult = true;
        }

        private static void ShowError(string message)
        {
            MessageBox.Show(message, "Внимание!", MessageBoxButton.OK, MessageBoxImage.Hand);
        }
    }
}
