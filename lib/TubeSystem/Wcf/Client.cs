using System;
using System.ServiceModel;
using RemotableObjects.WcfService.Interface;
using RemoteCore.WCF.Configuration;
using TubeSystem;

namespace RemoteCore.WCF.ClientServer
{
	/// <summary>
	/// Opens the channels to the inspection server's services.
	/// </summary>
	public static class Client
	{
		public static IWcfDataService MakeWcfDataChannel(WcfDataContractType dataContractType, bool useTcp, TransferMode transferMode, SecurityMode tcpSecurityMode, bool tcpReliableSessionEnabled, SecurityMode pipeSecurityMode, nqRegisterKnownBinaryTubeScanTypes knownTypes)
		{
			throw new NotImplementedException("Online mode: WCF client and the stand-in inspection server");
		}

		public static IWcfConfigService MakeWcfConfigChannel(WcfDataContractType dataContractType, bool useTcp, TransferMode transferMode, SecurityMode tcpSecurityMode, bool tcpReliableSessionEnabled, SecurityMode pipeSecurityMode, nqRegisterKnownBinaryTubeScanTypes knownTypes)
		{
			throw new NotImplementedException("Online mode: WCF client and the stand-in inspection server");
		}

		public static IWcfFileService MakeWcfFileChannel(WcfDataContractType dataContractType, bool useTcp, TransferMode transferMode, SecurityMode tcpSecurityMode, bool tcpReliableSessionEnabled, SecurityMode pipeSecurityMode, nqRegisterKnownBinaryTubeScanTypes knownTypes)
		{
			throw new NotImplementedException("Online mode: WCF client and the stand-in inspection server");
		}

		public static IWcfRollHistoryService MakeWcfRollHistoryChannel(WcfDataContractType dataContractType, bool useTcp, TransferMode transferMode, SecurityMode tcpSecurityMode, bool tcpReliableSessionEnabled, SecurityMode pipeSecurityMode, nqRegisterKnownBinaryTubeScanTypes knownTypes)
		{
			throw new NotImplementedException("Online mode: WCF client and the stand-in inspection server");
		}

		public static IWcfJobService MakeWcfJobChannel(WcfDataContractType dataContractType, bool useTcp, TransferMode transferMode, SecurityMode tcpSecurityMode, bool tcpReliableSessionEnabled, SecurityMode pipeSecurityMode, nqRegisterKnownBinaryTubeScanTypes knownTypes)
		{
			throw new NotImplementedException("Online mode: WCF client and the stand-in inspection server");
		}

		public static IWcfWorkflowService MakeWcfWorkflowChannel(WcfDataContractType dataContractType, bool useTcp, TransferMode transferMode, SecurityMode tcpSecurityMode, bool tcpReliableSessionEnabled, SecurityMode pipeSecurityMode, nqRegisterKnownBinaryTubeScanTypes knownTypes)
		{
			throw new NotImplementedException("Online mode: WCF client and the stand-in inspection server");
		}
	}
}
