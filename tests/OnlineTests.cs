/*
 * Drives the control against a ModuleStandIn on a free loopback port whose alarm table the maps in
 * Show mirror, checking labels, icons and the module's masks after clicks and selections. xUnit
 * makes a new instance for each test, so each test gets a fresh module and connection. Dispose
 * closes the connection before stopping the listener, so the serving thread leaves its read loop
 * and then ends on the failed accept. Tests also call io.Send on the control's own connection,
 * which works because every call runs in turn on the test thread.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Windows.Forms;
using LANNOTRA;
using LANNOTRA.Stubs;
using Xunit;

namespace LANNOTRA.Tests
{
	/// <summary>
	/// The control on a CIO opened to the stand-in module: AI 0's high alarm latches DO 1 and is
	/// in alarm, AI 0's and AI 1's low alarms (momentary) also drive DO 1, AI 2's high alarm drives
	/// DO 2.
	/// </summary>
	public class OnlineTests : IDisposable
	{
		/// <summary>
		/// DO 1 and DO 2 are alarm DOs, so the module ignores writes to them; DO 1 reads ON only
		/// because AI 0's latched high alarm starts in alarm.
		/// </summary>
		private TcpListener standIn = ModuleStandIn.Start(0, "01", 3, 3, "0HL1!", "0LM1", "1LM1", "2HM2");
		private CIO io;
		private AI_AlarmStruc[] hi = ControlTests.NoAlarms(3);
		private AI_AlarmStruc[] lo = ControlTests.NoAlarms(3);

		public OnlineTests()
		{
			CModule module = new CModule();
			module.aiCh = 3;
			module.doCh = 3;
			io = new CIO(module);
			io.Open("127.0.0.1", ((IPEndPoint)standIn.LocalEndpoint).Port);
		}

		public void Dispose()
		{
			io.Close();
			standIn.Stop();
		}

		private MultiDOAlarmCtrl Show()
		{
			hi[0].alarmMode = "L";
			hi[0].alarmDOCh = 1;
			lo[0].alarmMode = "M";
			lo[0].alarmDOCh = 1;
			lo[1].alarmMode = "M";
			lo[1].alarmDOCh = 1;
			hi[2].alarmMode = "M";
			hi[2].alarmDOCh = 2;
			return ControlTests.Show(io, io.isOffline, hi, lo);
		}

		private static void Refresh(MultiDOAlarmCtrl ctrl, string view)
		{
			((RadioButton)ctrl.Controls[view]).Checked = true;
			ctrl.UpdateMultiDOAlarmStatus(new byte[3]);
		}

		[Fact]
		public void DoViewShowsOutputsAndTheirAlarms()
		{
			MultiDOAlarmCtrl ctrl = Show();
			Assert.Equal(new[] { "DO_0 Normal DO OFF", "DO_1 Alarm DO ON", "DO_2 Alarm DO OFF" }, ControlTests.Labels(ctrl));
			TreeNodeCollection nodes = ControlTests.Tree(ctrl).Nodes[0].Nodes;
			Assert.Empty(nodes[0].Nodes);
			Assert.Equal(new[] { "AI_0_High_Alarm(Latch)", "AI_0_Low_Alarm(Momentary)", "AI_1_Low_Alarm(Momentary)" }, nodes[1].Nodes.Cast<TreeNode>().Select(n => n.Text));
			// Only AI 0's high alarm is ON, so DO 1's ON masks are hi 0001 and lo 0000: icon 1 for
			// the first child and 0 for the others.
			Assert.Equal(new[] { 1, 0, 0 }, nodes[1].Nodes.Cast<TreeNode>().Select(n => n.ImageIndex));
			Assert.Equal("AI_2_High_Alarm(Momentary)", Assert.Single(nodes[2].Nodes.Cast<TreeNode>()).Text);
			Assert.Equal("LANNOTRA", ctrl.assemName);
			Assert.Equal(ctrl.assemVer, ctrl.protoVer);
		}

		[Fact]
		public void PowerOnAndSafeViewsShowTheModulesMasks()
		{
			MultiDOAlarmCtrl ctrl = Show();
			// Power-on 0005 is DO 0 and DO 2, and safe 0002 is DO 1; alarm DOs are not masked out
			// of these, so DO 2 still shows a power-on value.
			Assert.Equal("!01", io.Send("~01500050002"));
			Refresh(ctrl, "rdoPO");
			Assert.Equal(new[] { "DO_0_Power On Value", "DO_1_Not_Defined", "DO_2_Power On Value" }, ControlTests.Labels(ctrl));
			Assert.Equal(2, ControlTests.Tree(ctrl).Nodes[0].Nodes[0].ImageIndex);
			Refresh(ctrl, "rdoSA");
			Assert.Equal(new[] { "DO_0_Not_Defined", "DO_1_Safe Value", "DO_2_Not_Defined" }, ControlTests.Labels(ctrl));
		}

		[Fact]
		public void SetButtonsWriteTheNormalOutputsThatAreOn()
		{
			MultiDOAlarmCtrl ctrl = Show();
			Assert.Equal("!01", io.Send("~01500000004"));
			Assert.Equal("!01", io.Send("@010001"));
			ctrl.UpdateMultiDOAlarmStatus(new byte[3]);
			// After @010001, DO 0 is the only normal output that is on, so Set Power On writes
			// power-on 0001; it leaves out DO 1 although DO 1 is ON, and keeps safe 0004. Set Safe
			// Value later writes safe 0001, which drops DO 2.
			ControlTests.Button(ctrl, "btnSetPowerOn").PerformClick();
			Refresh(ctrl, "rdoPO");
			Assert.Equal(new[] { "DO_0_Power On Value", "DO_1_Not_Defined", "DO_2_Not_Defined" }, ControlTests.Labels(ctrl));
			Refresh(ctrl, "rdoSA");
			Assert.Equal(new[] { "DO_0_Not_Defined", "DO_1_Not_Defined", "DO_2_Safe Value" }, ControlTests.Labels(ctrl));

			Refresh(ctrl, "rdoDO");
			ControlTests.Button(ctrl, "btnSetSafeValue").PerformClick();
			Refresh(ctrl, "rdoSA");
			Assert.Equal(new[] { "DO_0_Safe Value", "DO_1_Not_Defined", "DO_2_Not_Defined" }, ControlTests.Labels(ctrl));
		}

		[Theory]
		[InlineData(0)]
		[InlineData(1)]
		public void SelectingANormalOutputTogglesItOnTheModule(int useProtocol)
		{
			io.useProtocol = useProtocol;
			MultiDOAlarmCtrl ctrl = Show();
			ControlTests.Select(ctrl, "DO_0 Normal DO OFF");
			// 0003 is DO 0 as toggled plus DO 1 from the latched alarm; both useProtocol values
			// must give this result.
			Assert.Equal("!010003", io.Send("@01"));
			ctrl.UpdateMultiDOAlarmStatus(new byte[3]);
			Assert.Equal(new[] { "DO_0 Normal DO ON", "DO_1 Alarm DO ON", "DO_2 Alarm DO OFF" }, ControlTests.Labels(ctrl));
			ControlTests.Select(ctrl, "DO_0 Normal DO ON");
			Assert.Equal("!010002", io.Send("@01"));
		}

		[Fact]
		public void SelectingALatchedAlarmClearsIt()
		{
			MultiDOAlarmCtrl ctrl = Show();
			bool asked = false;
			// A Windows Forms timer ticks on the UI thread, so it can close the form titled
			// Information that selecting the latched alarm opens.
			Timer closer = new Timer();
			closer.Interval = 200;
			closer.Tick += delegate
			{
				foreach (Form form in Application.OpenForms)
				{
					if (form.Text == "Information")
					{
						asked = true;
						form.Close();
						closer.Stop();
						return;
					}
				}
			};
			closer.Start();
			ControlTests.Select(ctrl, "AI_0_High_Alarm(Latch)");
			Assert.True(asked);
			ctrl.UpdateMultiDOAlarmStatus(new byte[3]);
			// The latch is cleared and DO 1's momentary alarms are not in alarm, so DO 1 turns OFF
			// and the alarm icon drops to 0.
			Assert.Equal("DO_1 Alarm DO OFF", ControlTests.Labels(ctrl)[1]);
			Assert.Equal(0, ControlTests.Tree(ctrl).Nodes[0].Nodes[1].Nodes[0].ImageIndex);
		}

		[Fact]
		public void RefusalKeepsTheOutputsAndMappingAndAutoConfigDisablesSetButtons()
		{
			io.module.autoConfig = true;
			MultiDOAlarmCtrl ctrl = Show();
			Assert.False(ControlTests.Button(ctrl, "btnSetPowerOn").Enabled);
			Assert.False(ControlTests.Button(ctrl, "btnSetSafeValue").Enabled);

			ControlTests.Select(ctrl, "DO_0 Normal DO OFF");
			// The module answers ?01 to ID 02, so SendCmd returns -2; the control must keep its
			// last outputs, with DO 0 as toggled, and its alarm children.
			io.module.ID = "02";
			ctrl.UpdateAlarmMap(hi, lo);
			ctrl.UpdateMultiDOAlarmStatus(new byte[3]);
			Assert.Equal(new[] { "DO_0 Normal DO ON", "DO_1 Alarm DO ON", "DO_2 Alarm DO OFF" }, ControlTests.Labels(ctrl));
			Assert.Equal("AI_0_High_Alarm(Latch)", ControlTests.Tree(ctrl).Nodes[0].Nodes[1].Nodes[0].Text);
			Assert.Equal("AI_2_High_Alarm(Momentary)", ControlTests.Tree(ctrl).Nodes[0].Nodes[2].Nodes[0].Text);
		}

		[Fact]
		public void EachControlKeepsItsOwnMapAndOfflineFlag()
		{
			io.module.autoConfig = true;
			MultiDOAlarmCtrl offline = new MultiDOAlarmCtrl(io, true);
			Assert.True(ControlTests.Button(offline, "btnSetPowerOn").Enabled);
			Assert.True(ControlTests.Button(offline, "btnSetSafeValue").Enabled);

			MultiDOAlarmCtrl ctrl = Show();
			CModule other = new CModule();
			other.aiCh = 1;
			other.doCh = 1;
			// This second control, on a one-channel module, must not alter the first: the first
			// control's refresh still shows three DOs and three alarms under DO 1.
			ControlTests.Show(new CIO(other), true, ControlTests.NoAlarms(1), ControlTests.NoAlarms(1));
			ctrl.UpdateMultiDOAlarmStatus(new byte[3]);
			Assert.Equal(new[] { "DO_0 Normal DO OFF", "DO_1 Alarm DO ON", "DO_2 Alarm DO OFF" }, ControlTests.Labels(ctrl));
			Assert.Equal(3, ControlTests.Tree(ctrl).Nodes[0].Nodes[1].Nodes.Count);
		}
	}
}
