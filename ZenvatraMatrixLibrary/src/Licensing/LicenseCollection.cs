/*
 * Stores LicenseEntry objects in the list inherited from ItemCollection and gives typed wrappers
 * over it for indexing, adding, inserting, removing, searching and copying. Most members forward
 * straight to the matching InnerList call. The bulk adds pass each entry through AddItem, and a
 * null source is ignored.
 */
using System;

namespace Zenvatra.MatrixLibrary.Licensing
{
    [Serializable]
    internal sealed class LicenseCollection : ItemCollection
    {
        public LicenseCollection()
        {

        }

        public LicenseEntry this[int index]
        {
            // The as cast returns null, instead of throwing, when the stored element is not a
            // LicenseEntry.
            get { return this.InnerList[index] as LicenseEntry; }
            set { this.InnerList[index] = value; }
        }

        public int AddItem(LicenseEntry item)
        {
            return this.InnerList.Add(item);
        }

        public void AddItems(LicenseEntry[] items)
        {
            // A null array adds nothing and raises no error.
            if (items == null)
                return;

            // Entries are appended in array order.
            foreach (LicenseEntry item in items)
                this.AddItem(item);
        }

        public void AddCollection(LicenseCollection items)
        {
            if (items == null)
                return;

            foreach (LicenseEntry item in items)
                this.AddItem(item);
        }

        public void InsertItem(int index, LicenseEntry item)
        {
            this.InnerList.Insert(index, item);
        }

        public void RemoveItem(LicenseEntry item)
        {
            this.InnerList.Remove(item);
        }

        public void CopyItemsTo(LicenseEntry[] array, int index)
        {
            this.InnerList.CopyTo(array, index);
        }

        public int IndexOfItem(LicenseEntry item)
        {
            return this.InnerList.IndexOf(item);
        }

        public bool ContainsItem(LicenseEntry item)
        {
            return this.InnerList.Contains(item);
        }

        /// <summary>
        /// Only calls the base implementation, so read-only handling is the same as in
        /// ItemCollection.
        /// </summary>
        protected override void SetReadOnly(bool isReadOnly)
        {
            base.SetReadOnly(isReadOnly);
        }
    }
}
