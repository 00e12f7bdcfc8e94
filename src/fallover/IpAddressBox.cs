using System.Windows.Controls;

namespace fallover
{
    /// <summary>
    /// Text box for an IPv4 address. IpAddress is the box's text as typed; nothing is checked here.
    /// </summary>
    public class IpAddressBox : TextBox
    {
        public string IpAddress
        {
            get
            {
                return Text;
            }
            set
            {
                Text = value;
            }
        }
    }
}
