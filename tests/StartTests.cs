using System;
using System.Windows.Forms;
using Communication;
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

		[Fact]
		public void StatisticsShowTheHandlersCountsAndTellWhenClosed()
		{
			Ui.Start();
			MessageHandler handler = new MessageHandler(new RS232(), null, null);
			handler.sent_messages = 17;
			handler.unique_sent_messages = 13;
			handler.received_messages = 11;
			handler.responsed_messages = 7;
			bool closed = false;
			SSCP.CommunicationStatistics form = new SSCP.CommunicationStatistics(handler, (s, e) => closed = true);
			form.Show();
			string text = Ui.AllText(form);
			Assert.Contains("17", text);
			Assert.Contains("13", text);
			Assert.Contains("11", text);
			Assert.Contains("7", text);
			form.Close();
			Assert.True(closed);
			handler.Disconnect();
		}
	}
}
