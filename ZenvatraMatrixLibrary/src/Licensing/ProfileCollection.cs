using System;
using System.Reflection;
using System.Runtime.CompilerServices;
#region License_00_000_SL

namespace Zenvatra.MatrixLibrary.Licensing {
	/// <summary>
	/// Profiles are kept in the base Items list in insertion order; duplicates and null entries are
	/// not rejected, so the same profile may appear more than once.
	/// </summary>
	[Serializable,
	DefaultMember("Item")]
	internal sealed class ProfileCollection : ItemCollection {
	#region Construction /////////////////////////////////////////////


	/// <summary>
	/// Construc a new instance of the class.
	/// </summary>
	public ProfileCollection() {
	}
	#endregion ///////////////////////////////////////////////////////


	#region Methods & Properties /////////////////////////////////////


	/// <summary>
	/// Gets the element at the specified index.
	/// </summary>
	/// <param name="index">The index.</param>
	/// <value>The element.</value>
	public new LicenseProfile this [int index] {
		get { return this.Items[index] as LicenseProfile; }

		set { this.Items[index] = value; }
	}


	/// <summary>
	/// Gets the element with the specified reference-id.
	/// </summary>
	/// <param name="referenceId">The reference-id.</param>
	/// <value>The element.</value>
	public new LicenseProfile this [string referenceId] {
		get {
			// The key is compared as a number, so any string that LicenseHelper.ParseInt maps to
			// the same integer finds the same profile.
			int referenceNo = LicenseHelper.ParseInt(referenceId);

			// Linear scan; the first profile with a matching ReferenceNo wins if several share it.
			foreach (LicenseProfile element in this)
				if (element.ReferenceNo == referenceNo)
					return element;

			// A missing reference number yields null rather than an exception, so callers must
			// check the result.
			return null;
		}
	}


	/// <summary>
	/// Adds an element to the collection.
	/// </summary>
	/// <param name="profile">The element.</param>
	/// <returns>The index of the element in the collection.</returns>
	public int AddProfile(LicenseProfile profile) {
		return this.Items.Add(profile);
	}


	/// <summary>
	/// Adds a list of elements to the collection.
	/// </summary>
	/// <param name="profiles">The list.</param>
	public void AddProfiles(LicenseProfile[] profiles) {
		// A null array is treated as empty and adds nothing.
		if (profiles == null) return;

		foreach (LicenseProfile element in profiles)
			AddProfile(element);
	}


	/// <summary>
	/// Adds a list of elements to the collection.
	/// </summary>
	/// <param name="profiles">The list.</param>
	public void AddProfileCollection(ProfileCollection profiles) {
		// A null collection is treated as empty; passing this collection itself would enumerate it
		// while adding to it.
		if (profiles == null) return;

		foreach (LicenseProfile element in profiles)
			AddProfile(element);
	}


	/// <summary>
	/// Inserts an element in the collection.
	/// </summary>
	/// <param name="index">The index.</param>
	/// <param name="profile">The element.</param>
	public void InsertProfile(int index, LicenseProfile profile) {
		// Index must lie between zero and Count inclusive, as with the underlying list.
		this.Items.Insert(index, profile);
	}


	/// <summary>
	/// Removes an element from the collection.
	/// </summary>
	/// <param name="profile">The element.</param>
	public void RemoveProfile(LicenseProfile profile) {
		// Only the first equal occurrence is removed; an absent profile is ignored silently.
		this.Items.Remove(profile);
	}


	/// <summary>
	/// Copies the elements of the collection to an array.
	/// </summary>
	/// <param name="array">The target array.</param>
	/// <param name="index">The index, in the target array.</param>
	public void CopyProfilesTo(LicenseProfile[] array, int index) {
		// The target array must have room from index for Count elements.
		this.Items.CopyTo(array, index);
	}


	/// <summary>
	/// Retrieves the index of an element.
	/// </summary>
	/// <param name="profile">The element.</param>
	/// <returns>The index, or -1 if the element isn't found. If there is
	/// more than one element in the collection, the index of the element
	/// with the lowest index is returned.</returns>
	public int IndexOfProfile(LicenseProfile profile) {
		return this.Items.IndexOf(profile);
	}


	/// <summary>
	/// Retrieves a value indicating whether a given element is a member of the collection.
	/// </summary>
	/// <param name="profile">The element.</param>
	/// <returns><c>true</c> if the element has been found in the collection, <c>false</c> otherwise.</returns>
	public bool ContainsProfile(LicenseProfile profile) {
		return this.Items.Contains(profile);
	}
	#endregion ///////////////////////////////////////////////////////
}
} // EOF
#endregion // License
