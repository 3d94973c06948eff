/*
 * Represents an inclusive span of IP addresses of one family, with the constructor ordering the
 * two ends through IPAddressComparer so that Contains needs only two comparisons. Assigning First
 * or Last raises Changed with the property name. Once SetReadOnly is called through
 * IChangeableObject, both setters throw. Owner is assigned by IPRangeCollection when the range is
 * added to it.
 */
using System;
using System.Net;

namespace Zenvatra.MatrixLibrary.Licensing
{
	[Serializable]
	internal sealed class IPRange : IChangeableObject
	{
		/// <summary>
		/// Set by IPRangeCollection on add and cleared on remove; the First setter also refuses
		/// changes while this owner is read-only.
		/// </summary>
		internal IPRangeCollection Owner;

		private bool m_readOnly;

		private IPAddress m_first;

		private IPAddress m_last;

		#region Public Members

		public event LicenseNoticeHandler Changed;

		private void RaiseChanged(LicenseNoticeArgs e)
		{
			if (Changed != null)
				Changed(this, e);
		}

		public IPRange()
		{
		}

		public IPRange(IPAddress first, IPAddress last)
		{
			Guard.ThrowIfNull(first, "first");
			Guard.ThrowIfNull(last, "last");

			// Both ends must share an address family, so a range running from an IPv4 address to
			// an IPv6 address is rejected.
			if (first.AddressFamily != last.AddressFamily)
				throw new ValueNotSetException("E_IPMustBeSameFamily");
			if (first == IPAddress.None || first == IPAddress.IPv6None ||
				last == IPAddress.None || last == IPAddress.IPv6None)
				throw new ValueNotSetException("E_InvalidIPRange");

			if (IPAddressComparer.Compare(first, last) > 0)
			{
				m_first = last;
				m_last = first;
			}
			else
			{
				m_first = first;
				m_last = last;
			}
		}

		public IPAddress First
		{
			get { return m_first; }
			set
			{
				StopIfReadOnly();
				if (Owner != null && Owner.IsReadOnly)
					throw new ValueNotSetException("E_LicenseReadOnly");
				if (value == IPAddress.None || value == IPAddress.IPv6None)
					throw new ValueNotSetException("E_InvalidIPRange");

				// Changed is raised only when the new value differs from the stored one, and the
				// notice carries the property name.
				if (m_first != value)
				{
					m_first = value;
					RaiseChanged(new LicenseNoticeArgs("First", this));
				}
			}
		}

		public IPAddress Last
		{
			get { return m_last; }
			set
			{
				StopIfReadOnly();
				if (value == IPAddress.None || value == IPAddress.IPv6None)
					throw new ValueNotSetException("E_InvalidIPRange");

				if (m_last != value)
				{
					m_last = value;
					RaiseChanged(new LicenseNoticeArgs("Last", this));
				}
			}
		}

		/// <summary>
		/// Both ends are inclusive, so an address equal to First or Last counts as contained.
		/// </summary>
		public bool Contains(IPAddress address)
		{
			if (IPAddressComparer.Compare(address, m_first) >= 0 && IPAddressComparer.Compare(address, m_last) <= 0)
				return true;
			return false;
		}

		public override string ToString()
		{
			// Falls back to the type name when either end is unset, as it is after the
			// parameterless constructor.
			if (m_first != null && m_last != null)
				return m_first.ToString() + " - " + m_last.ToString();
			return base.ToString();
		}

		#endregion

		#region IChangeableObject Members

		/// <summary>
		/// Nothing here clears the flag again, so from this point every First or Last assignment
		/// throws.
		/// </summary>
		void IChangeableObject.SetReadOnly()
		{
			m_readOnly = true;
		}

		#endregion

		#region Validation

		/// <summary>
		/// Throws if this range is read-only.
		/// </summary>
		private void StopIfReadOnly()
		{
			if (m_readOnly)
				throw new ValueNotSetException("E_ReadOnlyObject", "IPRange");
		}

		#endregion
	}
}
