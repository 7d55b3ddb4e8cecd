using System;
using System.Collections.Generic;
using TubeSystem.Objects;
using TubeSystem.Objects.Workflow;
using TubeSystem.StateManager.Production;
using TubeSystem.Workflow.NetCounters;

namespace TubeSystem
{
	/// <summary>
	/// The type ids that BinaryTypeIO writes (the index in the table) and the known types that
	/// each WCF operation is given.
	/// </summary>
	public class nqRegisterKnownBinaryTubeScanTypes
	{
		public static readonly nqRegisterKnownBinaryTubeScanTypes Instance = new nqRegisterKnownBinaryTubeScanTypes();

		private readonly List<Type> types = new List<Type> { typeof(DefectWorkflowData), typeof(DefectsData), typeof(RollTicket), typeof(ProductionStateId), typeof(WebNetCountersSupport) };

		public IEnumerable<Type> KnownTypes => types;

		public int GetTypeId(Type type)
		{
			int typeId = types.IndexOf(type);
			if (typeId < 0)
			{
				throw new ArgumentException("Type " + type + " is not registered.");
			}
			return typeId;
		}

		public Type GetTypeById(int typeId)
		{
			return types[typeId];
		}
	}
}
