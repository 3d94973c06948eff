using System;
using System.ComponentModel;

namespace Zenvatra.MatrixLibrary.Licensing
{
  // The event args for a CollectionChanged event.

  internal class CollectionChangeInfo: EventArgs
  {
    object element;
    CollectionChangeAction action;

    /// <summary>
    /// The parameterless form leaves Element null and Action at its default value.
    /// </summary>
    public CollectionChangeInfo()
      : base()
    {
    }

    public CollectionChangeInfo(CollectionChangeAction action, object element)
      : base()
    {
      this.element = element;
      this.action = action;
    }

    // Gets or sets the element that has been added, removed or replaced from the collection.

    public object Element
    {
      get
      {
        return element;
      }
      set
      {
        element = value;
      }
    }

    // Gets or sets the action performed on the collection.

    public CollectionChangeAction Action
    {
      get
      {
        return action;
      }
      set
      {
        action = value;
      }
    }
  }
}
