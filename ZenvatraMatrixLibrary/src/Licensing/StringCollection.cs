using System;
using System.Xml;
using System.Security.Permissions;

namespace Zenvatra.MatrixLibrary.Licensing
{
  // Encapsulates a collection of strings.

  [Serializable]
  internal sealed class StringCollection: ItemCollection
  {
    bool ignoreCase;

    public StringCollection()
      : base()
    {
    }

    // A typed collection of strings.

    public string this[int index]
    {
      get
      {
        return f()[index] as string;
      }
      set
      {
        f()[index] = value;
      }
    }

    // Gets or sets the string comparison sensitivity used to sort the items in the collection.

    public bool IgnoreCase
    {
      get
      {
        return ignoreCase;
      }
      set
      {
        ignoreCase = value;
      }
    }

    // Adds a string to the collection.

    public int Add(string item)
    {
      return f().Add(item);
    }

    // Adds a set of strings at the end of the collection.

    public void AddRange(string[] items)
    {
      if (items == null)
        return;
      foreach (string item in items)
        Add(item);
    }

    // Adds the strings from another collection at the end of this collection.

    public void AddRange(StringCollection items)
    {
      if (items == null)
        return;
      foreach (string item in items)
        Add(item);
    }

    // Insert a string into the collection at the specified index.

    public void Insert(int index, string item)
    {
      f().Insert(index, item);
    }

    // Removes the specified string from the collection.

    public void Remove(string item)
    {
      f().Remove(item);
    }

    // Copies the elements of the collection to an Array, starting at a particular Array index.

    public void CopyTo(string[] array, int index)
    {
      f().CopyTo(array, index);
    }

    // Returns the index of the specified string in the collection.

    public int IndexOf(string item)
    {
      int index = f().IndexOf(item);
      // An exact match is returned directly; with IgnoreCase set, a case-insensitive scan follows.
      if (!ignoreCase || index >= 0)
        return index;

      for (index = 0; index < Count; index++)
      {
        if (String.Compare(f()[index] as string, item, true) == 0)
          return index;
      }

      return -1;
    }

    // Determines wether a specified string is in the collection.

    public bool Contains(string item)
    {
      return IndexOf(item) >= 0;
    }


    public void WriteXml(XmlWriter writer, string collectionName, string itemName, string attributeName)
    {
      // An empty collection writes nothing, not even the enclosing element, and the writer is not
      // checked.
      if (Count == 0)
        return;

      Guard.ThrowIfNull(writer, "writer");

      if (itemName == null)
        itemName = "Item";

      if (attributeName == null)
        attributeName = "value";

      if (collectionName != null)
        writer.WriteStartElement(collectionName);

      foreach (string item in this)
      {
        writer.WriteStartElement(itemName);
        writer.WriteAttributeString(attributeName, item);
        writer.WriteEndElement();
      }

      if (collectionName != null)
        writer.WriteEndElement();
    }

    public bool ReadXml(XmlReader reader, string collectionName, string itemName, string attributeName, bool clear)
    {
      Guard.ThrowIfNull(reader, "reader");

      if (itemName == null)
        itemName = "Item";

      if (attributeName == null)
        attributeName = "value";

      // The method returns false without reading when the reader is not on the expected collection
      // element.
      if (collectionName != null)
      {
        if (reader.Name != collectionName)
          return false;

        reader.Read();
      }

      if (clear)
        Clear();

      while (!reader.EOF)
      {
        reader.MoveToContent();

        if (reader.IsStartElement())
        {
          if (reader.Name == itemName)
          {
            string text = reader.GetAttribute(attributeName);
            if (text != null)
              Add(text);

            reader.Read();

            // Without a collection name only one item is read.
            if (collectionName == null)
              break;
          }
          else
            reader.Read();
        }
        else
        {
          reader.Read();
          break;
        }

      }

      return true;
    }
  }
}
