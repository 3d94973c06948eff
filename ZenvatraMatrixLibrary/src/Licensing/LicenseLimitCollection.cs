/*
 * Holds LicenseLimit items that can nest: any limit whose CanContainLimits is true has its own
 * Limits collection, and the lookups here walk that tree recursively. Searches by type and by ID
 * scan a whole level before descending into containers. Searches by ordinal number the limits in
 * depth-first pre-order. Adding a limit stamps it with this collection as its parent and with the
 * associated license. Evaluate and Verify stop at the first status that is not Ok, while
 * EvaluateMinimum keeps the lowest UpdatePolicy.
 */
using System.Collections;
using System.ComponentModel;
using System.Reflection;
using System;

namespace Zenvatra.MatrixLibrary.Licensing
{
	[Serializable()]
    internal sealed class LicenseLimitCollection : ItemCollection
	{
		#region Constructors

		/// <summary>
		/// The owner is fixed here; when it is a LicenseLimit, AssociatedLicense can later be set
		/// only to that limit's own License.
		/// </summary>
		public LicenseLimitCollection(LicenseMode license, object owner)
		{
			m_license = license;
			m_owner = owner;
		}

		public LicenseLimitCollection()
		{
		}

		#endregion

		#region Properties

		public LicenseMode AssociatedLicense
		{
			get	{ return m_license; }
			set
			{
				// The object casts make this a reference comparison, so a distinct but equal
				// LicenseMode is still refused.
				LicenseLimit l = m_owner as LicenseLimit;
				if (l != null && (object)value != (object)l.License)
					throw new ValueNotSetException("E_CannotChangeAssociatedLicense");
				m_license = value;	
			}
		}

		public object Owner
		{
			get { return this.m_owner; }
		}

		#endregion
		#region Indexer

		public LicenseLimit this[int index]
		{
			get	{ return List[index] as LicenseLimit; }
			set { List[index] = value; }
		}

		/// <summary>
		/// Returns the first limit whose type is, or derives from, the given type, searching nested
		/// collections too; null when none matches.
		/// </summary>
		public LicenseLimit this[Type type]
		{
			get { return FindFirstByTypeNested(type, true); }
		}

		#endregion

		/// <summary>
		/// An ID starting with '#' is resolved as a type search (see FindByIdOrNested); any other
		/// ID is matched against limit IDs, ignoring case.
		/// </summary>
		public LicenseLimit this[string limitId]
		{
			get	{ return FindByIdOrNested(limitId); }
		}

		#region CollectionBase Members

		public void Add(LicenseLimit limit)
		{
			List.Add(limit);
		}

		public void Insert(int index, LicenseLimit limit)
		{
			List.Insert(index, limit);
		}

		public void Remove(LicenseLimit limit)
		{
			List.Remove(limit);
		}

		public void CopyTo(LicenseLimit[] array, int index)
		{
			List.CopyTo(array, index);
		}

		public int IndexOf(LicenseLimit limit)
		{
			return List.IndexOf(limit);
		}

		public bool Contains(LicenseLimit limit)
		{
			return List.Contains(limit);
		}

		#endregion

		#region Event Handlers

		protected override void OnChanged(CollectionChangeInfo e)
		{
			LicenseLimit limit = e.Element as LicenseLimit;
			if (e.Action == CollectionChangeAction.Add)
			{
				// Only a limit without a parent is claimed, so an existing parent is kept; on
				// remove, the parent is cleared only if it is this collection.
				if (limit.ParentCollection == null)
					limit.ParentCollection = this;
				// When this collection has a license, it overwrites the added limit's License, so
				// direct members end up sharing that one LicenseMode.
				if (m_license != null && (object)limit.License != (object)m_license)
					limit.License = m_license;
			}
			else if (e.Action == CollectionChangeAction.Remove && limit.ParentCollection == this)
				limit.ParentCollection = null;

			base.OnChanged(e);
		}

		#endregion

		/// <summary>
		/// Checks direct members only, in list order, returning the first non-Ok result from
		/// GetCheckStatus; an empty collection yields Ok.
		/// </summary>
		internal KeyFormat Evaluate(LicenseContext context)
		{
			foreach (LicenseLimit limit in this)
			{
				KeyFormat status = limit.GetCheckStatus(context);
				if (status != KeyFormat.Ok)
					return status;
			}
			return KeyFormat.Ok;
		}

		internal KeyFormat Verify(LicenseContext context)
		{
			foreach (LicenseLimit limit in this)
			{
				KeyFormat status = limit.GetValidationResult(context);
				if (status != KeyFormat.Ok)
					return status;
			}
			return KeyFormat.Ok;
		}

		/// <summary>
		/// Starts at Available and keeps the lowest value returned, stopping early at Unavailable;
		/// for example, results of Available then Unavailable give Unavailable without asking later
		/// limits.
		/// </summary>
		internal UpdatePolicy EvaluateMinimum(LicenseContext context)
		{
			UpdatePolicy a;
			UpdatePolicy r = UpdatePolicy.Available;

			foreach (LicenseLimit limit in this)
			{
				a = limit.IsLimitAvailable(context);
				if (a < r)
				{
					r = a;
					if (a == UpdatePolicy.Unavailable)
						break;
				}
			}

			return r;
		}

		internal void IncrementUsage()
		{
			System.Threading.Interlocked.Increment(ref m_usageCount);
		}

		/// <summary>
		/// Returns true once the count falls to zero or below; one IncrementUsage followed by one
		/// DecrementUsage gives true.
		/// </summary>
		internal bool DecrementUsage()
		{
			m_usageCount--;
			return m_usageCount <= 0;
		}

		#region Type retrieval

		/// <summary>
		/// Gets all limits of the specified type.
		/// </summary>
		public LicenseLimit[] GetByType(Type limitType, bool includeDerived)
		{
			ArrayList tempList = new ArrayList();
			CollectByType(tempList, this, limitType, includeDerived);

			// The typed ToArray yields a real LicenseLimit[], so the as-cast succeeds; no matches
			// give an empty array.
			object tempArray = tempList.ToArray(typeof(LicenseLimit));
			return tempArray as LicenseLimit[];
		}

		/// <summary>
		/// Matches at one level are added before recursing, so for [X{Y}, Z], where all three
		/// match, the result order is X, Z, Y.
		/// </summary>
		private static void CollectByType(ArrayList list, LicenseLimitCollection limits, Type limitType, bool includeDerived)
		{
			foreach (LicenseLimit limit in limits)
			{
				if (includeDerived)
				{
					if (limitType.IsAssignableFrom(limit.GetType()))
						list.Add(limit);
				}
				else if (limit.GetType() == limitType)
					list.Add(limit);
			}

			foreach (LicenseLimit limit in limits)
			{
				if (limit.CanContainLimits)
					CollectByType(list, limit.Limits, limitType, includeDerived);
			}
		}

		/// <summary>
		/// Get the first limit with the given type.
		/// </summary>
		public LicenseLimit FindFirstByTypeNested(Type limitType, bool includeDerived)
		{
			return FindFirst(limitType, includeDerived, this);
		}

		/// <summary>
		/// A level is checked before its containers, but the first container's subtree is searched
		/// fully before the second one's: in [A{B{M}}, C{M2}], M wins over M2.
		/// </summary>
		private static LicenseLimit FindFirst(Type limitType, bool includeDerived, LicenseLimitCollection limits)
		{
			foreach (LicenseLimit limit in limits)
			{
				if (includeDerived)
				{
					if (limitType.IsAssignableFrom(limit.GetType()))
						return limit;
				}
				else if (limit.GetType() == limitType)
					return limit;
			}

			foreach (LicenseLimit limit in limits)
			{
				if (limit.CanContainLimits)
				{
					LicenseLimit child = FindFirst(limitType, includeDerived, limit.Limits);
					if (child != null)
						return child;
				}
			}

			return null;
		}

		#endregion

		#region Id retrieval

		public LicenseLimit FindByIdOrNested(string limitId)
		{
            // The text after '#' goes to LicenseLimit.FromId, and only the runtime type of the
            // returned limit is used for a type search; a null from FromId gives null.
            if (limitId != null && limitId.Length > 0 && limitId[0] == '#')
            {
                LicenseLimit info = LicenseLimit.FromId(limitId.Substring(1));
                if (info == null)
                    return null;

                return this.FindFirstByTypeNested(info.GetType(), true);
            }
            else return GetByLimitId(limitId, this);
		}

		private static LicenseLimit GetByLimitId(string limitId, LicenseLimitCollection limits)
		{
			foreach (LicenseLimit limit in limits)
			{
				// The third argument makes the match case-insensitive.
				if (string.Compare(limitId, limit.ID, true) == 0)
					return limit;
			}

			foreach (LicenseLimit limit in limits)
			{
				if (limit.CanContainLimits)
				{
					LicenseLimit child = GetByLimitId(limitId, limit.Limits);
					if (child != null)
						return child;
				}
			}

			return null;
		}

		#endregion

		/// <summary>
		/// Ordinals run in depth-first pre-order across nesting: for [A{B, C}, D], A is 0, B is 1,
		/// C is 2 and D is 3. Ordinals out of range give null.
		/// </summary>
		public LicenseLimit GetAt(int ordinal)
		{
			int c = 0;
			return GetByLimitOrdinal(ordinal, this, ref c);
		}

		private static LicenseLimit GetByLimitOrdinal(int ordinal, LicenseLimitCollection limits, ref int currentOrdinal)
		{
			foreach (LicenseLimit limit in limits)
			{
				if (currentOrdinal == ordinal)
					return limit;
				currentOrdinal++;

				if (limit.CanContainLimits)
				{
					LicenseLimit child = GetByLimitOrdinal(ordinal, limit.Limits, ref currentOrdinal);
					if (child != null)
						return child;
				}
			}

			return null;
		}

		/// <summary>
		/// The inverse of GetAt, using the same pre-order numbering; returns -1 when the limit is
		/// not found anywhere in the tree.
		/// </summary>
		public int IndexOfLimit(LicenseLimit limit)
		{
			Guard.ThrowIfNull(limit, "limit");
			int c = 0;
			return GetLimitOrdinal(limit, this, ref c);
		}

		private static int GetLimitOrdinal(LicenseLimit searchLimit, LicenseLimitCollection limits, ref int currentOrdinal)
		{
			foreach (LicenseLimit limit in limits)
			{
				if (limit == searchLimit)
					return currentOrdinal;
				currentOrdinal++;

				if (limit.CanContainLimits)
				{
					int ordinal = GetLimitOrdinal(searchLimit, limit.Limits, ref currentOrdinal);
					if (ordinal > -1)
						return ordinal;
				}
			}

			return -1;
		}

		#region Filtering

		public LicenseLimit[] GetExtendable(bool canExtendOnly)
		{
			if (Count == 0)
				return new LicenseLimit[0];

			ArrayList list = new ArrayList();
			// IsAssignableFrom also matches interfaces, so this gathers, from every nesting level,
			// the limits that implement ILicenseManager.
			CollectByType(list, this, typeof(ILicenseManager), true);
			if (list.Count == 0)
				return new LicenseLimit[0];

			if (canExtendOnly)
			{
				int index = 0;
				// The index advances only when nothing is removed, so the item that shifts into
				// the freed slot is still checked.
				while (index < list.Count)
				{
					if (!(list[index] as ILicenseManager).IsRegistered)
						list.RemoveAt(index);
					else index++;
				}
			}

			return list.ToArray(typeof(LicenseLimit)) as LicenseLimit[];
		}

		/// <summary>
		/// Returns every ILicenseManager limit in the tree, registered or not.
		/// </summary>
		public LicenseLimit[] GetLimits()
		{
			return GetExtendable(false);
		}

		#endregion

		#region Fields

		private LicenseMode m_license;
		/// <summary>
		/// Not serialized, so the count starts again at zero after deserialization.
		/// </summary>
		[NonSerialized]
		private int m_usageCount;
		/// <summary>
		/// Set only by the two-argument constructor and null otherwise.
		/// </summary>
		private readonly object m_owner;

		#endregion
	}
}
