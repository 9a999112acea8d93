using System;

namespace LANNOTRA
{
	/// <summary>
	/// One AI alarm's setting: alarmMode "D" disable, "M" momentary, "L" latch; alarmDOCh the DO
	/// it drives.
	/// </summary>
	public struct AI_AlarmStruc
	{
		public string alarmMode;
		public short alarmDOCh;
	}

	/// <summary>
	/// The module's AI alarm and DO commands. h is an upper-case hex digit, AA the module's ID.
	/// </summary>
	public class AIProtocol
	{
		/// <summary>
		/// @AA: the DO mask, hhhh.
		/// </summary>
		public static short GetMulti_AI_DOStatus(CIO io, ref CmdDebug cmd, ref short doVal, byte[] doBit)
		{
			string data = string.Empty;
			short status = Protocol.SendCmd(io, ref cmd, "@" + io.module.ID, 4, ref data);
			if (status == 0)
			{
				doVal = (short)Convert.ToUInt16(data, 16);
				Protocol.toBinary((ushort)doVal, io.module.doCh, doBit);
			}
			return status;
		}

		/// <summary>
		/// ch -1: @AAhhhh writes the whole mask; else #AA1c0v writes channel c.
		/// </summary>
		public static short SetAI_DOOutput(CIO io, ref CmdDebug cmd, short ch, short value)
		{
			string data = string.Empty;
			string command;
			if (ch < 0)
				command = "@" + io.module.ID + value.ToString("X4");
			else
				command = "#" + io.module.ID + "1" + ch.ToString("X") + "0" + value.ToString();
			return Protocol.SendCmd(io, ref cmd, command, 0, ref data);
		}

		/// <summary>
		/// ~AA4: the power-on and safe masks, hhhhhhhh.
		/// </summary>
		public static short GetPower_Safe_AI(CIO io, ref CmdDebug cmd, ref ushort po, ref ushort sa)
		{
			string data = string.Empty;
			short status = Protocol.SendCmd(io, ref cmd, "~" + io.module.ID + "4", 8, ref data);
			if (status == 0)
			{
				po = Convert.ToUInt16(data.Substring(0, 4), 16);
				sa = Convert.ToUInt16(data.Substring(4, 4), 16);
			}
			return status;
		}

		/// <summary>
		/// ~AA5hhhhhhhh: writes the power-on and safe masks.
		/// </summary>
		public static short SetPower_Safe_AI(CIO io, ref CmdDebug cmd, ushort po, ushort sa)
		{
			string data = string.Empty;
			return Protocol.SendCmd(io, ref cmd, "~" + io.module.ID + "5" + po.ToString("X4") + sa.ToString("X4"), 0, ref data);
		}

		/// <summary>
		/// ~AAMc: the AI channels whose high (limitValue, hi) and low (stateValue, lo) alarms are
		/// mapped to DO c.
		/// </summary>
		public static short GetAIAlarmDOCh_HiLo(CIO io, ref CmdDebug cmd, short doCh, ref short limitValue, ref short stateValue, byte[] hi, byte[] lo)
		{
			return GetAlarmMasks(io, ref cmd, "M", doCh, ref limitValue, ref stateValue, hi, lo);
		}

		/// <summary>
		/// ~AANc: the same for the alarms on DO c that are ON.
		/// </summary>
		public static short GetAIAlarmON_HiLo(CIO io, ref CmdDebug cmd, short doCh, ref short limitValue, ref short stateValue, byte[] hi, byte[] lo)
		{
			return GetAlarmMasks(io, ref cmd, "N", doCh, ref limitValue, ref stateValue, hi, lo);
		}

		/// <summary>
		/// ~AACxc: clears the latch of AI c's high (x 1) or low (x 0) alarm.
		/// </summary>
		public static short ClearAI_AlarmLatch(CIO io, ref CmdDebug cmd, short hilo, short ch)
		{
			string data = string.Empty;
			return Protocol.SendCmd(io, ref cmd, "~" + io.module.ID + "C" + hilo.ToString() + ch.ToString("X"), 0, ref data);
		}

		private static short GetAlarmMasks(CIO io, ref CmdDebug cmd, string code, short doCh, ref short hiMask, ref short loMask, byte[] hi, byte[] lo)
		{
			string data = string.Empty;
			short status = Protocol.SendCmd(io, ref cmd, "~" + io.module.ID + code + doCh.ToString("X"), 8, ref data);
			if (status == 0)
			{
				hiMask = (short)Convert.ToUInt16(data.Substring(0, 4), 16);
				loMask = (short)Convert.ToUInt16(data.Substring(4, 4), 16);
				Protocol.toBinary((ushort)hiMask, io.module.aiCh, hi);
				Protocol.toBinary((ushort)loMask, io.module.aiCh, lo);
			}
			return status;
		}
	}
}
