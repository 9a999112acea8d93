// A stand-in for the I/O module (analog inputs whose alarms drive digital outputs), a device these
// machines lack. It listens on the loopback address, one connection at a time, and answers the
// module's ASCII command set from its own state: the normal DO mask, the power-on and safe masks
// and the alarm table.
// Usage: ModuleStandIn.exe PORT ID AICH DOCH [ALARM...], ALARM = <ai><H|L><D|M|L><do>[!]
// (one hex digit each for ai and do; ! = in alarm now), e.g. 0HL1!
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace LANNOTRA.Stubs
{
	public class ModuleStandIn
	{
		private class Alarm
		{
			public uint ai;
			public bool high;
			public char mode;
			public uint doCh;
			public bool on;
		}

		private string id;
		private uint aiCh;
		private uint doCh;
		private uint doMask;
		private uint powerOn;
		private uint safe;
		private List<Alarm> alarms = new List<Alarm>();

		private ModuleStandIn(string id, int aiCh, int doCh, string[] alarmWords)
		{
			this.id = id;
			this.aiCh = (uint)aiCh;
			this.doCh = (uint)doCh;
			foreach (string word in alarmWords)
			{
				Alarm alarm = new Alarm();
				alarm.ai = uint.Parse(word.Substring(0, 1), NumberStyles.HexNumber);
				alarm.high = word[1] == 'H';
				alarm.mode = word[2];
				alarm.doCh = uint.Parse(word.Substring(3, 1), NumberStyles.HexNumber);
				alarm.on = alarm.mode != 'D' && word.EndsWith("!");
				alarms.Add(alarm);
			}
		}

		/// <summary>
		/// Starts a module on the loopback port (0 for a free one) and returns its listener.
		/// </summary>
		public static TcpListener Start(int port, string id, int aiCh, int doCh, params string[] alarmWords)
		{
			ModuleStandIn module = new ModuleStandIn(id, aiCh, doCh, alarmWords);
			TcpListener listener = new TcpListener(IPAddress.Loopback, port);
			listener.Start();
			Thread thread = new Thread(delegate() { module.Serve(listener); });
			thread.IsBackground = true;
			thread.Start();
			return listener;
		}

		public static void Main(string[] args)
		{
			string[] alarmWords = new string[Math.Max(0, args.Length - 4)];
			Array.Copy(args, 4, alarmWords, 0, alarmWords.Length);
			TcpListener listener = Start(int.Parse(args[0]), args[1], int.Parse(args[2]), int.Parse(args[3]), alarmWords);
			Console.WriteLine("Module " + args[1] + " listening on " + listener.LocalEndpoint);
			Thread.Sleep(Timeout.Infinite);
		}

		private void Serve(TcpListener listener)
		{
			while (true)
			{
				TcpClient client;
				try
				{
					client = listener.AcceptTcpClient();
				}
				catch (Exception)
				{
					return; // the listener was stopped
				}
				try
				{
					NetworkStream stream = client.GetStream();
					StringBuilder command = new StringBuilder();
					int b;
					while ((b = stream.ReadByte()) >= 0)
					{
						if (b != '\r')
						{
							command.Append((char)b);
							continue;
						}
						byte[] reply = Encoding.ASCII.GetBytes(Answer(command.ToString()) + "\r");
						stream.Write(reply, 0, reply.Length);
						command.Length = 0;
					}
				}
				catch (IOException)
				{
				}
				client.Close();
			}
		}

		private string Answer(string command)
		{
			lock (this)
			{
				string data = null;
				if (command.Length >= 3 && command.Substring(1, 2) == id)
					data = Execute(command[0], command.Substring(3));
				return (data == null ? "?" : "!") + id + data;
			}
		}

		/// <summary>
		/// The data of the reply, or null for a command the module cannot take.
		/// </summary>
		private string Execute(char lead, string rest)
		{
			uint value;
			if (lead == '@' && rest.Length == 0)
				return Outputs().ToString("X4");
			if (lead == '@' && Hex(rest, 4, out value))
			{
				doMask = value & ~AlarmDOs();
				return string.Empty;
			}
			if (lead == '#' && rest.Length == 4 && rest[0] == '1' && Hex(rest.Substring(1, 1), 1, out value) && value < doCh && rest[2] == '0' && (rest[3] == '0' || rest[3] == '1'))
			{
				uint bit = (1u << (int)value) & ~AlarmDOs();
				doMask = rest[3] == '1' ? doMask | bit : doMask & ~bit;
				return string.Empty;
			}
			if (lead != '~' || rest.Length == 0)
				return null;
			string arg = rest.Substring(1);
			switch (rest[0])
			{
				case '4':
					return arg.Length == 0 ? powerOn.ToString("X4") + safe.ToString("X4") : null;
				case '5':
					if (!Hex(arg, 8, out value))
						return null;
					powerOn = value >> 16;
					safe = value & 0xFFFF;
					return string.Empty;
				case 'M':
				case 'N':
					if (!Hex(arg, 1, out value) || value >= doCh)
						return null;
					uint hi = 0;
					uint lo = 0;
					foreach (Alarm alarm in alarms)
					{
						if (alarm.doCh != value || (rest[0] == 'N' && !alarm.on))
							continue;
						if (alarm.high)
							hi |= 1u << (int)alarm.ai;
						else
							lo |= 1u << (int)alarm.ai;
					}
					return hi.ToString("X4") + lo.ToString("X4");
				case 'C':
					if (arg.Length != 2 || (arg[0] != '0' && arg[0] != '1') || !Hex(arg.Substring(1), 1, out value) || value >= aiCh)
						return null;
					foreach (Alarm alarm in alarms)
					{
						if (alarm.ai == value && alarm.high == (arg[0] == '1') && alarm.mode == 'L')
							alarm.on = false;
					}
					return string.Empty;
			}
			return null;
		}

		/// <summary>
		/// The DO mask as read: normal outputs as written, alarm outputs ON while one of their alarms is.
		/// </summary>
		private uint Outputs()
		{
			uint mask = doMask & ~AlarmDOs();
			foreach (Alarm alarm in alarms)
			{
				if (alarm.on)
					mask |= 1u << (int)alarm.doCh;
			}
			return mask;
		}

		private uint AlarmDOs()
		{
			uint mask = 0;
			foreach (Alarm alarm in alarms)
			{
				if (alarm.mode == 'M' || alarm.mode == 'L')
					mask |= 1u << (int)alarm.doCh;
			}
			return mask;
		}

		private static bool Hex(string text, int length, out uint value)
		{
			value = 0;
			return text.Length == length && uint.TryParse(text, NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out value);
		}
	}
}
