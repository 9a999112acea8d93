// The host's part: fills a CModule, opens its CIO and shows the control, refreshed each second.
// Usage: Example.exe HOST PORT ID AICH DOCH [ALARM...], ALARM = <ai><H|L><D|M|L><do>[!] (the ! is ignored)
using System;
using System.Windows.Forms;

namespace LANNOTRA.Example
{
	public class Program
	{
		[STAThread]
		public static void Main(string[] args)
		{
			CModule module = new CModule();
			module.ID = args[2];
			module.aiCh = short.Parse(args[3]);
			module.doCh = short.Parse(args[4]);
			CIO io = new CIO(module);
			// Open catches a connection failure and leaves isOffline true, so the program carries
			// on offline and the title and control both reflect that.
			io.Open(args[0], int.Parse(args[1]));

			AI_AlarmStruc[] hi = new AI_AlarmStruc[module.aiCh];
			AI_AlarmStruc[] lo = new AI_AlarmStruc[module.aiCh];
			// Each channel starts with both alarms disabled, and only channels named by an ALARM
			// argument are overwritten below.
			for (int i = 0; i < module.aiCh; i++)
			{
				hi[i].alarmMode = "D";
				lo[i].alarmMode = "D";
			}
			for (int k = 5; k < args.Length; k++)
			{
				AI_AlarmStruc alarm;
				// For "0HL1!", ai is 0, 'H' picks the high array, the mode is "L" and alarmDOCh is
				// 1, since ai and do are each one hex digit.
				alarm.alarmMode = args[k].Substring(2, 1);
				alarm.alarmDOCh = Convert.ToInt16(args[k].Substring(3, 1), 16);
				int ai = Convert.ToInt32(args[k].Substring(0, 1), 16);
				// Any letter other than 'H' selects the low alarm.
				if (args[k][1] == 'H')
					hi[ai] = alarm;
				else
					lo[ai] = alarm;
			}

			Form form = new Form();
			form.Text = "Module " + module.ID + (io.isOffline ? " (offline)" : string.Empty);
			form.ClientSize = new System.Drawing.Size(480, 322);
			MultiDOAlarmCtrl ctrl = new MultiDOAlarmCtrl(io, io.isOffline);
			form.Controls.Add(ctrl);
			ctrl.UpdateAlarmMap(hi, lo);
			Timer timer = new Timer();
			timer.Interval = 1000;
			// Each tick passes a fresh all-zero array of aiCh bytes.
			timer.Tick += delegate { ctrl.UpdateMultiDOAlarmStatus(new byte[module.aiCh]); };
			timer.Start();
			Application.Run(form);
			// Runs once the form closes and Application.Run returns.
			io.Close();
		}
	}
}
