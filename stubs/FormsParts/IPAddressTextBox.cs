// Stand-in for rj2_cs.Forms.IPAddressTextBox: a text box for an IPv4 address that takes only digits, dots and
// editing keys.
using System.Windows.Forms;

namespace rj2_cs.Forms
{
	public class IPAddressTextBox : TextBox
	{
		public IPAddressTextBox()
		{
			this.MaxLength = 15;
		}

		protected override void OnKeyPress(KeyPressEventArgs e)
		{
			if (!char.IsDigit(e.KeyChar) && e.KeyChar != '.' && !char.IsControl(e.KeyChar))
				e.Handled = true;
			base.OnKeyPress(e);
		}
	}
}
