/*
 * Creates an opened WCF client channel for each of the server's services. Every public Make method
 * passes a service name, the transfer mode, the TCP security mode and the known types to
 * MakeChannel. MakeChannel builds a net.tcp binding and an address from WcfSessionConfiguration's
 * Host and Port, and registers the data-contract known types on every contract operation. It then
 * opens the channel and ties the factory's lifetime to the channel's.
 */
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
			return MakeChannel<IWcfDataService>("Data", transferMode, tcpSecurityMode, knownTypes);
		}

		public static IWcfConfigService MakeWcfConfigChannel(WcfDataContractType dataContractType, bool useTcp, TransferMode transferMode, SecurityMode tcpSecurityMode, bool tcpReliableSessionEnabled, SecurityMode pipeSecurityMode, nqRegisterKnownBinaryTubeScanTypes knownTypes)
		{
			return MakeChannel<IWcfConfigService>("Config", transferMode, tcpSecurityMode, knownTypes);
		}

		public static IWcfFileService MakeWcfFileChannel(WcfDataContractType dataContractType, bool useTcp, TransferMode transferMode, SecurityMode tcpSecurityMode, bool tcpReliableSessionEnabled, SecurityMode pipeSecurityMode, nqRegisterKnownBinaryTubeScanTypes knownTypes)
		{
			return MakeChannel<IWcfFileService>("File", transferMode, tcpSecurityMode, knownTypes);
		}

		public static IWcfRollHistoryService MakeWcfRollHistoryChannel(WcfDataContractType dataContractType, bool useTcp, TransferMode transferMode, SecurityMode tcpSecurityMode, bool tcpReliableSessionEnabled, SecurityMode pipeSecurityMode, nqRegisterKnownBinaryTubeScanTypes knownTypes)
		{
			return MakeChannel<IWcfRollHistoryService>("RollHistory", transferMode, tcpSecurityMode, knownTypes);
		}

		public static IWcfJobService MakeWcfJobChannel(WcfDataContractType dataContractType, bool useTcp, TransferMode transferMode, SecurityMode tcpSecurityMode, bool tcpReliableSessionEnabled, SecurityMode pipeSecurityMode, nqRegisterKnownBinaryTubeScanTypes knownTypes)
		{
			return MakeChannel<IWcfJobService>("Job", transferMode, tcpSecurityMode, knownTypes);
		}

		public static IWcfWorkflowService MakeWcfWorkflowChannel(WcfDataContractType dataContractType, bool useTcp, TransferMode transferMode, SecurityMode tcpSecurityMode, bool tcpReliableSessionEnabled, SecurityMode pipeSecurityMode, nqRegisterKnownBinaryTubeScanTypes knownTypes)
		{
			return MakeChannel<IWcfWorkflowService>("Workflow", transferMode, tcpSecurityMode, knownTypes);
		}

		/// <summary>
		/// Always net.tcp without a reliable session (WcfSessionConfiguration's UseTcp and
		/// TcpReliableSessionEnabled): named pipes and reliable sessions are not in the .NET client. The
		/// channel is opened here, so a server that is down throws at once (within the short open timeout).
		/// </summary>
		private static T MakeChannel<T>(string service, TransferMode transferMode, SecurityMode tcpSecurityMode, nqRegisterKnownBinaryTubeScanTypes knownTypes) where T : IClientChannel
		{
			// Raising MaxReceivedMessageSize from the default of 65536 bytes lets large replies
			// through, such as a full GetRecordedAfter(0, 0) or GetFinishedRolls array.
			NetTcpBinding binding = new NetTcpBinding(tcpSecurityMode) { TransferMode = transferMode, OpenTimeout = TimeSpan.FromSeconds(2), MaxReceivedMessageSize = int.MaxValue };
			ChannelFactory<T> factory = new ChannelFactory<T>(binding, new EndpointAddress(string.Format("net.tcp://{0}:{1}/{2}", WcfSessionConfiguration.Host, WcfSessionConfiguration.Port, service)));
			// Known types are registered per operation, so any operation's reply may carry one of
			// the registered subclasses. A derived type that is not registered cannot be
			// deserialized.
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
			// The IClientChannel constraint on T is what makes Open and Closed available on the
			// created channel.
			T channel = factory.CreateChannel();
			// The factory is not returned to callers, so aborting it when the channel closes is
			// what releases it.
			channel.Closed += delegate { factory.Abort(); };
			try
			{
				channel.Open();
			}
			catch
			{
				// Aborting before the rethrow means the caller receives just the exception, with
				// no half-built factory left open.
				factory.Abort();
				throw;
			}
			return channel;
		}
	}
}
