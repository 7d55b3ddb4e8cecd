using System;
using System.ServiceModel;
using TubeSystem.StateManager.Production;
using TubeSystem.Workflow.NetCounters;

namespace RemotableObjects.WcfService.Interface
{
	// Each service is a plain contract that the server implements; the interface that the editor
	// names adds IClientChannel for the channel that ChannelFactory creates.

	[ServiceContract]
	public interface IWcfDataContract
	{
	}

	public interface IWcfDataService : IWcfDataContract, IClientChannel
	{
	}

	[ServiceContract]
	public interface IWcfConfigContract
	{
	}

	public interface IWcfConfigService : IWcfConfigContract, IClientChannel
	{
	}

	[ServiceContract]
	public interface IWcfFileContract
	{
		string FilePath { [OperationContract] get; }

		string FileName { [OperationContract] get; }
	}

	public interface IWcfFileService : IWcfFileContract, IClientChannel
	{
	}

	[ServiceContract]
	public interface IWcfRollHistoryContract
	{
	}

	public interface IWcfRollHistoryService : IWcfRollHistoryContract, IClientChannel
	{
	}

	[ServiceContract]
	public interface IWcfJobContract
	{
	}

	public interface IWcfJobService : IWcfJobContract, IClientChannel
	{
	}

	[ServiceContract]
	public interface IWcfWorkflowContract
	{
	}

	public interface IWcfWorkflowService : IWcfWorkflowContract, IClientChannel
	{
	}
}
