/*
 * Helpers that build the control as a host does and read its tree, followed by two tests that need
 * no module: toggling outputs on a CIO that was never opened, and a send that gets no reply. The
 * helpers find the tree view and the buttons by child name, so OnlineTests depends on those names
 * as well.
 */
using System;
using System.Linq;
using System.Net.Sockets;
using System.Windows.Forms;
using LANNOTRA;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LANNOTRA.Tests
{
	public class ControlTests
	{
		/// <summary>
		/// The host's part: a control in a shown form, its alarm map, one refresh.
		/// </summary>
		internal static MultiDOAlarmCtrl Show(CIO io, bool offline, AI_AlarmStruc[] hi, AI_AlarmStruc[] lo)
		{
			MultiDOAlarmCtrl ctrl = new MultiDOAlarmCtrl(io, offline);
			Form form = new Form();
			form.Controls.Add(ctrl);
			form.Show();
			ctrl.UpdateAlarmMap(hi, lo);
			ctrl.UpdateMultiDOAlarmStatus(new byte[io.module.aiCh]);
			return ctrl;
		}

		internal static AI_AlarmStruc[] NoAlarms(int aiCh)
		{
			AI_AlarmStruc[] alarms = new AI_AlarmStruc[aiCh];
			for (int i = 0; i < aiCh; i++)
				alarms[i].alarmMode = "D";
			return alarms;
		}

		internal static TreeView Tree(MultiDOAlarmCtrl ctrl)
		{
			return (TreeView)ctrl.Controls["doAlarmView"];
		}

		internal static string[] Labels(MultiDOAlarmCtrl ctrl)
		{
			return Tree(ctrl).Nodes[0].Nodes.Cast<TreeNode>().Select(n => n.Text).ToArray();
		}

		/// <summary>
		/// Searches the DO nodes and their alarm children; setting SelectedNode acts as the user's
		/// click, and when several nodes share the text, the last one found wins.
		/// </summary>
		internal static void Select(MultiDOAlarmCtrl ctrl, string text)
		{
			foreach (TreeNode node in Tree(ctrl).Nodes[0].Nodes)
			{
				if (node.Text == text)
					Tree(ctrl).SelectedNode = node;
				foreach (TreeNode child in node.Nodes)
				{
					if (child.Text == text)
						Tree(ctrl).SelectedNode = child;
				}
			}
		}

		internal static Button Button(MultiDOAlarmCtrl ctrl, string name)
		{
			return (Button)ctrl.Controls[name];
		}

		[Fact]
		public void OfflineToggleKeepsMaskAndEnablesSetButtons()
		{
			CModule module = new CModule();
			module.aiCh = 2;
			module.doCh = 3;
			module.autoConfig = true;
			// The CIO is never opened, so io.isOffline stays true although false is passed here;
			// the test expects the toggles to show anyway and both set buttons to stay enabled
			// despite autoConfig.
			MultiDOAlarmCtrl ctrl = Show(new CIO(module), false, NoAlarms(2), NoAlarms(2));
			Assert.Equal(new[] { "DO_0 Normal DO OFF", "DO_1 Normal DO OFF", "DO_2 Normal DO OFF" }, Labels(ctrl));

			Select(ctrl, "DO_0 Normal DO OFF");
			Select(ctrl, "DO_2 Normal DO OFF");
			ctrl.UpdateMultiDOAlarmStatus(new byte[2]);

			Assert.Equal(new[] { "DO_0 Normal DO ON", "DO_1 Normal DO OFF", "DO_2 Normal DO ON" }, Labels(ctrl));
			Assert.True(Button(ctrl, "btnSetPowerOn").Enabled);
			Assert.True(Button(ctrl, "btnSetSafeValue").Enabled);
		}

		[Fact]
		public void SendCmdWithoutReplyGivesMinusOne()
		{
			// The listener never accepts, yet the connect still succeeds; Send then waits out the
			// 1000 ms read time-out, catches the IOException and returns null, so SendCmd gives -1
			// with cmd.send recorded and data untouched.
			TcpListener silent = new TcpListener(System.Net.IPAddress.Loopback, 0);
			silent.Start();
			try
			{
				CIO io = new CIO(new CModule());
				Assert.True(io.Open("127.0.0.1", ((System.Net.IPEndPoint)silent.LocalEndpoint).Port));
				CmdDebug cmd = new CmdDebug("ReadDO");
				string data = null;
				Assert.Equal(-1, Protocol.SendCmd(io, ref cmd, "@01", 4, ref data));
				Assert.Equal("@01", cmd.send);
				Assert.Null(data);
				io.Close();
			}
			finally
			{
				silent.Stop();
			}
		}
	}
}
