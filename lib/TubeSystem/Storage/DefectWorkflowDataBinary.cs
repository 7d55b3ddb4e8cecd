using System;
using System.IO;
using TubeStorage.Binary;
using TubeStorage.Persistence;

namespace TubeSystem.Objects.Workflow
{
	public partial class DefectWorkflowData
	{
		void IBinaryAccess.BinaryWrite(BinaryTypeIO io, BinaryWriter writer)
		{
			throw new NotImplementedException("Workflow files, defect file and roll queues");
		}

		void IBinaryAccess.BinaryRead(BinaryTypeIO io, BinaryReader reader, int version)
		{
			throw new NotImplementedException("Workflow files, defect file and roll queues");
		}
	}
}
