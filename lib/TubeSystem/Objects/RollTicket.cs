/*
 * Holds the serializable record of one roll and the order statuses it passes through. Each
 * constructed ticket gets a fresh roll id, and its folder path is derived from the data root each
 * time it is read.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using TubeSystem.Objects.Orders;

namespace TubeSystem.Objects.Orders
{
	public enum nqOrderStatus
	{
		Pending,
		Production,
		Sealed,
		Skipped,
		Deleted
	}
}

namespace TubeSystem.Objects
{
	/// <summary>
	/// The ticket of one roll; its item file and its folder under PathProcessData carry RelativeDirectory as name.
	/// </summary>
	[DataContract]
	public class RollTicket
	{
		public static readonly RollTicket Dummy = new RollTicket { RollId = Guid.Empty.ToString(), RelativeDirectory = string.Empty };

		/// <summary>
		/// The field initializer gives each constructed ticket a new random GUID string.
		/// </summary>
		[DataMember] public string RollId = Guid.NewGuid().ToString();
		[DataMember] public string Operator;
		[DataMember] public string ProductName;
		[DataMember] public string RelativeDirectory;
		[DataMember] public string InspectionMachineSerialNumber;
		[DataMember] public int RollNumber;
		[DataMember] public int RepeatCounter;
		/// <summary>
		/// The lanes across one repeat; null when unknown.
		/// </summary>
		[DataMember] public int? RepeatConfig;
		[DataMember] public nqOrderStatus OrderStatus;
		[DataMember] public DateTime LocalSealedTime;
		[DataMember] public DateTime UtcSealedTime;
		[DataMember] public DateTime LocalSkippedTime;
		[DataMember] public DateTime UtcSkippedTime;
		[DataMember] public DateTime LocalGarbageTime;
		[DataMember] public DateTime UtcGarbageTime;

		/// <summary>
		/// A null RelativeDirectory is treated as empty. The base path is re-read from the
		/// environment on each call, so changing TUBE_BASE_PATH moves the result.
		/// </summary>
		public string AbsoluteDirectory => Path.Combine(nqDirectory.PathProcessData, RelativeDirectory ?? string.Empty);

		public override string ToString()
		{
			return string.Format("{0} ({1}, roll {2}, {3})", RelativeDirectory, ProductName, RollNumber, OrderStatus);
		}
	}
}
