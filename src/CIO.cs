using System;
using System.IO;
using System.Net.Sockets;
using System.Text;

namespace LANNOTRA
{
	/// <summary>
	/// The module's settings, filled by the host.
	/// </summary>
	public class CModule
	{
		public string ID = "01";
		public string Firmware = string.Empty;
		public short aiCh;
		public short doCh;
		public bool autoConfig;
	}

	/// <summary>
	/// The connection to the module: TCP, as through a serial-to-Ethernet gateway.
	/// </summary>
	public class CIO
	{
		public CModule module;
		public bool isOffline = true;
		public int useProtocol;
		private TcpClient client;

		public CIO(CModule module)
		{
			this.module = module;
		}

		public bool Open(string host, int port)
		{
			Close();
			try
			{
				client = new TcpClient(host, port);
				client.GetStream().ReadTimeout = 1000;
				isOffline = false;
			}
			catch (SocketException)
			{
				client = null;
			}
			return !isOffline;
		}

		public void Close()
		{
			if (client != null)
				client.Close();
			client = null;
			isOffline = true;
		}

		/// <summary>
		/// Writes the command and CR; returns the reply up to its CR, or null when offline, on
		/// time-out or a closed connection.
		/// </summary>
		public string Send(string command)
		{
			if (isOffline || client == null)
				return null;
			try
			{
				NetworkStream stream = client.GetStream();
				byte[] buffer = Encoding.ASCII.GetBytes(command + "\r");
				stream.Write(buffer, 0, buffer.Length);
				StringBuilder reply = new StringBuilder();
				int b;
				while ((b = stream.ReadByte()) != '\r')
				{
					if (b < 0)
						return null;
					reply.Append((char)b);
				}
				return reply.ToString();
			}
			catch (IOException)
			{
				return null;
			}
		}
	}
}
