/*
 * Wraps a production state name as a data-contract value. Equals, GetHashCode and both operators
 * compare only Id, so states can key dictionaries and be compared with ==.
 */
using System.Runtime.Serialization;

namespace TubeSystem.StateManager.Production
{
	/// <summary>
	/// A production state; two instances with the same id are equal, also after a WCF round trip.
	/// </summary>
	[DataContract]
	public class ProductionStateId
	{
		public static readonly ProductionStateId Unknown = new ProductionStateId("Unknown");
		public static readonly ProductionStateId Production = new ProductionStateId("Production");
		public static readonly ProductionStateId Stop = new ProductionStateId("Stop");

		[DataMember]
		public string Id { get; private set; }

		public ProductionStateId(string id)
		{
			Id = id;
		}

		public override bool Equals(object obj)
		{
			return obj is ProductionStateId other && other.Id == Id;
		}

		public override int GetHashCode()
		{
			return Id == null ? 0 : Id.GetHashCode();
		}

		/// <summary>
		/// The reference check runs first, so null == null is true. A null left side with a
		/// non-null right side gives false without calling Equals.
		/// </summary>
		public static bool operator ==(ProductionStateId a, ProductionStateId b)
		{
			return ReferenceEquals(a, b) || (!ReferenceEquals(a, null) && a.Equals(b));
		}

		public static bool operator !=(ProductionStateId a, ProductionStateId b)
		{
			return !(a == b);
		}

		public override string ToString()
		{
			return Id;
		}
	}
}
