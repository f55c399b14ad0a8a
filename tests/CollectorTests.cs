using System.Collections.Generic;
using System.Windows.Forms;
using Collector;
using Xunit;

namespace Tests
{
	public class CollectorTests
	{
		[Fact]
		public void MainFormListsTheSavedReaders()
		{
			MainForm form = CollectorApp.Start();
			Assert.NotNull(form);
			string[][] rows = CollectorApp.OnUi(() =>
			{
				ListView list = (ListView)CollectorApp.Member(form, "listViewReaders");
				List<string[]> items = new List<string[]>();
				foreach (ListViewItem item in list.Items)
					items.Add(new[] { item.Text, item.SubItems[2].Text, item.SubItems[3].Text });
				return items.ToArray();
			});
			Assert.Equal(new[] { "0", "読み取りテスト" }, new[] { rows[0][0], rows[0][1] });
			Assert.Equal(new[] { "1", "Magellan", "無効" }, rows[1]);
			Assert.Equal(new[] { "2", "Atid AT-880(WLAN)" }, new[] { rows[2][0], rows[2][1] });
			Assert.Equal(30, CollectorApp.Field<Dictionary<int, int>>("licenseList")[9]);
		}
	}
}
