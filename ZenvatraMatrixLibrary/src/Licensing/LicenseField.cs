using System;
using System.Threading;

namespace Zenvatra.MatrixLibrary.Licensing
{
	/// <summary>
	/// Describes a license info field
	/// </summary>
	[SerializableAttribute()]
	internal sealed class LicenseField : IFreezable
	{
		private bool frozen;

		private LicenseNoticeHandler changed;

		private string name;

		private string displayName;

		private ResponseKind fieldType;

		private string customTypeName;

		/// <summary>
		/// Adds a handler that is called when a property changes.
		/// </summary>
		public void AddChanged(LicenseNoticeHandler value)
		{
			LicenseNoticeHandler expected;
			LicenseNoticeHandler current = this.changed;
			do
			{
				expected = current;
				LicenseNoticeHandler combined = (LicenseNoticeHandler)Delegate.Combine(expected, value);
				// Publish the combined list only if no other thread replaced it since it was read;
				// otherwise retry with the newer list, so concurrent adds are not lost.
				current = Interlocked.CompareExchange(ref this.changed, combined, expected);
			}
			while ((object)current != (object)expected);
		}

		/// <summary>
		/// Removes a handler that is called when a property changes.
		/// </summary>
		public void RemoveChanged(LicenseNoticeHandler value)
		{
			LicenseNoticeHandler expected;
			LicenseNoticeHandler current = this.changed;
			do
			{
				expected = current;
				LicenseNoticeHandler remaining = (LicenseNoticeHandler)Delegate.Remove(expected, value);
				// Same compare-and-swap retry as AddChanged; removing a handler that is not
				// registered leaves the list unchanged.
				current = Interlocked.CompareExchange(ref this.changed, remaining, expected);
			}
			while ((object)current != (object)expected);
		}

		/// <summary>
		/// Notifies the registered handlers that a property changed.
		/// </summary>
		/// <param name="e">Describes which property changed.</param>
		private void OnChanged(LicenseNoticeArgs e)
		{
			if (this.changed != null)
			{
				this.changed(this, e);
			}
		}

		/// <summary>
		/// Creates a new license field.
		/// </summary>
		public LicenseField()
		{
		}

		/// <summary>
		/// Creates a new license field.
		/// </summary>
		/// <param name="name">The name of this license field.</param>
		/// <param name="displayName">The display name of this license field.</param>
		/// <param name="fieldType">The type of this license field.</param>
		/// <param name="customType">The custom .NET type name of this license field.</param>
		public LicenseField(string name, string displayName, ResponseKind fieldType, string customType)
		{
			// Fields are set directly, so construction raises no change notice.
			this.name = name;
			this.displayName = displayName;
			this.fieldType = fieldType;
			this.customTypeName = customType;
		}

		/// <summary>
		/// Gets the name of the field.
		/// </summary>
		public string Name
		{
			get
			{
				return this.name;
			}
			set
			{
				// The frozen check comes before the equality test, so once frozen even assigning
				// the current value throws.
				this.ThrowIfFrozen();
				// Handlers are notified only on a real change; strings compare by value.
				if (this.name != value)
				{
					this.name = value;
					this.OnChanged(new LicenseNoticeArgs("Name", this));
				}
			}
		}

		/// <summary>
		/// Gets the display name of the field.
		/// </summary>
		public string DisplayName
		{
			get
			{
				return this.displayName;
			}
			set
			{
				this.ThrowIfFrozen();
				if (this.displayName != value)
				{
					this.displayName = value;
					this.OnChanged(new LicenseNoticeArgs("DisplayName", this));
				}
			}
		}

		/// <summary>
		/// Gets the .NET type of the field value.
		/// </summary>
		public ResponseKind FieldType
		{
			get
			{
				return this.fieldType;
			}
			set
			{
				this.ThrowIfFrozen();
				if (this.fieldType != value)
				{
					this.fieldType = value;
					this.OnChanged(new LicenseNoticeArgs("FieldType", this));
				}
			}
		}

		/// <summary>
		/// Gets the custom type of the field if exists.
		/// </summary>
		public string CustomTypeName
		{
			get
			{
				return this.customTypeName;
			}
			set
			{
				this.ThrowIfFrozen();
				if (this.customTypeName != value)
				{
					this.customTypeName = value;
					this.OnChanged(new LicenseNoticeArgs("CustomTypeName", this));
				}
			}
		}

		/// <summary>
		/// Returns a System.String that represents the current System.Object.
		/// </summary>
		/// <returns>A System.String that represents the current System.Object.</returns>
		public override string ToString()
		{
			// "Seats" and "seats" give "Seats (seats)"; a null name there prints as "Seats ()".
			// Both null fall back to the type name.
			if (this.displayName != null)
			{
				return string.Format("{0} ({1})", this.displayName, this.name);
			}
			if (this.name != null)
			{
				return this.name;
			}
			return base.ToString();
		}

		void IFreezable.B()
		{
			// Freezing is one-way; nothing here clears the flag, so every later setter call
			// throws.
			this.frozen = true;
		}

		private void ThrowIfFrozen()
		{
			if (this.frozen)
			{
				throw new LicenseException("E_LicenseReadOnly");
			}
		}
	}
}
