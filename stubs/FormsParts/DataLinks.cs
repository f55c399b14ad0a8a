// Stand-in for the Windows Data Link dialog (MSDASC.DataLinksClass, through COM) and the ADODB.Connection it returns:
// PromptNew shows a dialog where the user types a connection string, and returns a Connection holding it, or null on
// cancel.
using System.Drawing;
using System.Windows.Forms;

namespace ADODB
{
	public class Connection
	{
		public string ConnectionString { get; set; }
	}
}

namespace MSDASC
{
	public class DataLinksClass
	{
		public object PromptNew()
		{
			using (Form form = new Form())
			{
				form.Text = "データ リンク プロパティ";
				form.ClientSize = new Size(420, 90);
				form.FormBorderStyle = FormBorderStyle.FixedDialog;
				form.StartPosition = FormStartPosition.CenterParent;
				Label label = new Label { Text = "接続文字列 (例: DSN=collector)", Location = new Point(10, 10), AutoSize = true };
				TextBox text = new TextBox { Name = "connectionString", Location = new Point(10, 30), Width = 400 };
				Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(250, 58) };
				Button cancel = new Button { Text = "キャンセル", DialogResult = DialogResult.Cancel, Location = new Point(335, 58) };
				form.Controls.AddRange(new Control[] { label, text, ok, cancel });
				form.AcceptButton = ok;
				form.CancelButton = cancel;
				if (form.ShowDialog() != DialogResult.OK)
					return null;
				return new ADODB.Connection { ConnectionString = text.Text };
			}
		}
	}
}
