/*
 * Fixed WCF settings and the server address the editor connects with. The constant properties
 * choose the DataContractSerializer, net.tcp, buffered transfer, no security and no reliable
 * session. Host and Port read the environment on every call.
 */
using System;
using System.ServiceModel;

namespace RemoteCore.WCF.Configuration
{
	public enum WcfDataContractType
	{
		DataContractSerializer
	}

	/// <summary>
	/// How the editor reaches the inspection server: net.tcp at TUBE_SERVER_HOST / TUBE_SERVER_PORT (default localhost / 8730).
	/// </summary>
	public static class WcfSessionConfiguration
	{
		public static WcfDataContractType DataContractType => WcfDataContractType.DataContractSerializer;
		public static bool UseTcp => true;
		public static TransferMode TransferMode => TransferMode.Buffered;
		public static SecurityMode TcpSecurityMode => SecurityMode.None;
		public static bool TcpReliableSessionEnabled => false;
		public static SecurityMode PipeSecurityMode => SecurityMode.None;

		public static string Host
		{
			get
			{
				string host = Environment.GetEnvironmentVariable("TUBE_SERVER_HOST");
				return string.IsNullOrEmpty(host) ? "localhost" : host;
			}
		}

		public static int Port
		{
			get
			{
				string port = Environment.GetEnvironmentVariable("TUBE_SERVER_PORT");
				// An unset or empty TUBE_SERVER_PORT gives 8730. Any other value must be an
				// integer, or int.Parse throws, so a bad value fails on the first read of Port
				// rather than falling back to the default.
				return string.IsNullOrEmpty(port) ? 8730 : int.Parse(port);
			}
		}
	}
}
