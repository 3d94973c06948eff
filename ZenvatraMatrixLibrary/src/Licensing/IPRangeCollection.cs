/*
 * Holds IPRange items in a typed list built on ItemCollection. It keeps each range's Owner
 * pointing at the collection it was added to. The OnChanged override runs for each add or remove
 * notice: it claims the range on add and releases it on remove.
 */
using System.Collections;
using System.ComponentModel;
using System;

namespace Zenvatra.MatrixLibrary.Licensing
{
	[Serializable()]
    internal sealed class IPRangeCollection : ItemCollection
	{
		#region Constructors

		public IPRangeCollection()
		{
		}

		#endregion
		
		#region Indexer

		public IPRange this[int index]
		{
			get	{ return List[index] as IPRange; }
			set { List[index] = value; }
		}

		#endregion

		#region Event Handlers

		/// <summary>
		/// Adding a range that already has an Owner throws NotSupportedException. This includes
		/// adding it to this same collection a second time, so a range must be removed from its old
		/// collection first.
		/// </summary>
		protected override void OnChanged(CollectionChangeInfo e)
		{
			IPRange range = e.Element as IPRange;
			if (e.Action == CollectionChangeAction.Add)
			{
				if (range.Owner != null)
					throw new System.NotSupportedException();
				range.Owner = this;
			}
			else if (e.Action == CollectionChangeAction.Remove)
				range.Owner = null;

			base.OnChanged(e);
		}

		#endregion
		#region CollectionBase Members

		public void Add(IPRange range)
		{
			List.Add(range);
		}

		public void Insert(int index, IPRange range)
		{
			List.Insert(index, range);
		}

		public void Remove(IPRange range)
		{
			List.Remove(range);
		}

		public void CopyTo(IPRange[] array, int index)
		{
			List.CopyTo(array, index);
		}

		public int IndexOf(IPRange range)
		{
			return List.IndexOf(range);
		}

		public bool Contains(IPRange range)	
		{
			return List.Contains(range);
		}

		#endregion 
	}
}
