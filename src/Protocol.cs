using System;

namespace LANNOTRA
{
	/// <summary>
	/// The last command sent and reply received under a name.
	/// </summary>
	public class CmdDebug
	{
		public string name;
		public string send = string.Empty;
		public string receive = string.Empty;

		public CmdDebug(string name)
		{
			this.name = name;
		}
	}

	public class Utility
	{
		/// <summary>
		/// The digits of the firmware text as a number: "A2.30" gives 230, no digits gives 0.
		/// </summary>
		public static int ToFirmware(string firmware)
		{
			int value = 0;
			foreach (char c in firmware)
			{
				if (c >= '0' && c <= '9')
					value = value * 10 + (c - '0');
			}
			return value;
		}
	}

	public class Protocol
	{
		public static string GetVersion()
		{
			return typeof(Protocol).Assembly.GetName().Version.ToString();
		}

		/// <summary>
		/// bits[i] = bit i of value, for i below count.
		/// </summary>
		public static void toBinary(uint value, int count, byte[] bits)
		{
			for (int i = 0; i < count; i++)
				bits[i] = (byte)((value >> i) & 1);
		}

		/// <summary>
		/// Sends the command and records it and the reply in cmd. Returns 0 with data when the
		/// reply is "!" + ID + dataLen characters, -1 when there is no reply, -2 for any other
		/// reply ("?" + ID is a refusal).
		/// </summary>
		public static short SendCmd(CIO io, ref CmdDebug cmd, string command, int dataLen, ref string data)
		{
			string head = "!" + io.module.ID;
			cmd.send = command;
			cmd.receive = io.Send(command);
			if (cmd.receive == null)
				return -1;
			if (cmd.receive.Length != head.Length + dataLen || !cmd.receive.StartsWith(head, StringComparison.Ordinal))
				return -2;
			data = cmd.receive.Substring(head.Length);
			return 0;
		}
	}
}
