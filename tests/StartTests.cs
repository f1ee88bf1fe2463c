/*
 * Opens MainForm with no device and checks its title, disconnected status, three top menus and
 * connect items, and that the About handler raises exactly one dialog naming the program.
 */
using System;
using System.Windows.Forms;
using Xunit;

namespace ZalneTro.Tests
{
	public class StartTests
	{
		[Fact]
		public void MainWindowOpensDisconnectedWithItsMenus()
		{
			Ui.Start();
			using (MainForm form = new MainForm())
			{
				form.Show();
				// A short pump lets the shown form process its pending messages before its state
				// is read.
				Ui.Wait(200);
				Assert.Equal("DSP Tool", form.Text);
				Assert.Equal("Disconnected", Ui.Get<StatusBarPanel>(form, "comm_status_BP").Text);
				Assert.Equal(new[] { "&File", "&Communication", "&Drive" }, Array.ConvertAll(new MenuItem[] { form.Menu.MenuItems[0], form.Menu.MenuItems[1], form.Menu.MenuItems[2] }, m => m.Text));
				Assert.True(Ui.Get<MenuItem>(form, "connectB").Enabled);
				Assert.False(Ui.Get<MenuItem>(form, "disconnectB").Enabled);
			}
		}

		[Fact]
		public void AboutOpensAndCloses()
		{
			Ui.Start();
			using (MainForm form = new MainForm())
			{
				form.Show();
				var dialogs = Ui.Dialogs(() => Ui.Click(form, "menuItem7_Click"));
				Assert.Single(dialogs);
				Assert.Contains("About DSP Tool", dialogs[0]);
				Assert.Contains("Version 1.0.0.0", dialogs[0]);
			}
		}
	}
}
