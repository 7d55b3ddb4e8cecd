using System;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Description;
using RemotableObjects.WcfService.Interface;
using RemoteCore.WCF.Configuration;
using TubeSystem;

namespace RemoteCore.WCF.ClientServer
{
	/// <summary>
	/// Opens the channels to the inspection server's services: net.tcp://host:port/&lt;Service&gt;.
	/// </summary>
	public static class Client
	{
		public static IWcfDataService MakeWcfDataChannel(WcfDataContractType dataContractType, bool useTcp, TransferMode transferMode, SecurityMode tcpSecurityMode, bool tcpReliableSessionEnabled, SecurityMode pipeSecurityMode, nqRegisterKnownBinaryTubeScanTypes knownTypes)
		{
			return MakeChannel<IWcfDataService>("Data", useTcp, transferMode, tcpSecurityMode, tcpReliableSessionEnabled, knownTypes);
		}

		public static IWcfConfigService MakeWcfConfigChannel(WcfDataContractType dataContractType, bool useTcp, TransferMode transferMode, SecurityMode tcpSecurityMode, bool tcpReliableSessionEnabled, SecurityMode pipeSecurityMode, nqRegisterKnownBinaryTubeScanTypes knownTypes)
		{
			return MakeChannel<IWcfConfigService>("Config", useTcp, transferMode, tcpSecurityMode, tcpReliableSessionEnabled, knownTypes);
		}

		public static IWcfFileService MakeWcfFileChannel(WcfDataContractType dataContractType, bool useTcp, TransferMode transferMode, SecurityMode tcpSecurityMode, bool tcpReliableSessionEnabled, SecurityMode pipeSecurityMode, nqRegisterKnownBinaryTubeScanTypes knownTypes)
		{
			return MakeChannel<IWcfFileService>("File", useTcp, transferMode, tcpSecurityMode, tcpReliableSessionEnabled, knownTypes);
		}

		public static IWcfRollHistoryService MakeWcfRollHistoryChannel(WcfDataContractType dataContractType, bool useTcp, TransferMode transferMode, SecurityMode tcpSecurityMode, bool tcpReliableSessionEnabled, SecurityMode pipeSecurityMode, nqRegisterKnownBinaryTubeScanTypes knownTypes)
		{
			return MakeChannel<IWcfRollHistoryService>("RollHistory", useTcp, transferMode, tcpSecurityMode, tcpReliableSessionEnabled, knownTypes);
		}

		public static IWcfJobService MakeWcfJobChannel(WcfDataContractType dataContractType, bool useTcp, TransferMode transferMode, SecurityMode tcpSecurityMode, bool tcpReliableSessionEnabled, SecurityMode pipeSecurityMode, nqRegisterKnownBinaryTubeScanTypes knownTypes)
		{
			return MakeChannel<IWcfJobService>("Job", useTcp, transferMode, tcpSecurityMode, tcpReliableSessionEnabled, knownTypes);
		}

		public static IWcfWorkflowService MakeWcfWorkflowChannel(WcfDataContractType dataContractType, bool useTcp, TransferMode transferMode, SecurityMode tcpSecurityMode, bool tcpReliableSessionEnabled, SecurityMode pipeSecurityMode, nqRegisterKnownBinaryTubeScanTypes knownTypes)
		{
			return MakeChannel<IWcfWorkflowService>("Workflow", useTcp, transferMode, tcpSecurityMode, tcpReliableSessionEnabled, knownTypes);
		}

		/// <summary>
		/// Named pipes and reliable sessions are not in the .NET client. The channel is opened here, so a
		/// server that is down throws at once (within the short open timeout).
		/// </summary>
		private static T MakeChannel<T>(string service, bool useTcp, TransferMode transferMode, SecurityMode tcpSecurityMode, bool tcpReliableSessionEnabled, nqRegisterKnownBinaryTubeScanTypes knownTypes) where T : IClientChannel
		{
			if (!useTcp || tcpReliableSessionEnabled)
			{
				throw new NotSupportedException("Only net.tcp without reliable sessions is supported.");
			}
			NetTcpBinding binding = new NetTcpBinding(tcpSecurityMode) { TransferMode = transferMode, OpenTimeout = TimeSpan.FromSeconds(2), MaxReceivedMessageSize = int.MaxValue };
			ChannelFactory<T> factory = new ChannelFactory<T>(binding, new EndpointAddress(string.Format("net.tcp://{0}:{1}/{2}", WcfSessionConfiguration.Host, WcfSessionConfiguration.Port, service)));
			foreach (OperationDescription operation in factory.Endpoint.Contract.Operations)
			{
				foreach (Type type in knownTypes.KnownTypes)
				{
					// Only data contracts can be known types of the DataContractSerializer.
					if (type.IsDefined(typeof(DataContractAttribute), false))
					{
						operation.KnownTypes.Add(type);
					}
				}
			}
			T channel = factory.CreateChannel();
			channel.Closed += delegate { factory.Abort(); };
			try
			{
				channel.Open();
			}
			catch
			{
				factory.Abort();
				throw;
			}
			return channel;
		}
	}
}
