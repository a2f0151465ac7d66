using System.Net;
using System.Net.Sockets;
using System.Windows.Forms;

namespace sessioninterfaces.DiscoveryControls
{
    /// <summary>
    /// A box for an IPv4 address; GetAddressBytes gives its four bytes (zeros while it holds no address).
    /// </summary>
    public class IPAddressControl : TextBox
    {
        public bool AllowInternalTab { get; set; }

        public bool AutoHeight { get; set; }

        public byte[] GetAddressBytes()
        {
            IPAddress address;
            if (IPAddress.TryParse(Text.Trim(), out address) && address.AddressFamily == AddressFamily.InterNetwork)
                return address.GetAddressBytes();
            return new byte[4];
        }

        public void SetAddressBytes(byte[] bytes)
        {
            Text = new IPAddress(bytes).ToString();
        }
    }
}
