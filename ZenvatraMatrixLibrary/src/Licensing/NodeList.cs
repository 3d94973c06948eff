/*
 * Gives Node-typed access to the storage that f() returns. Every member forwards its call to f();
 * the indexer getter casts the result back to Node, and the AddRange overloads feed items through
 * Add one by one.
 */
using System;
using System.Collections.Generic;

namespace Zenvatra.MatrixLibrary.Licensing
{
    internal sealed class NodeList : ItemCollection
    {
        public NodeList()
        {
        }

        public Node this[int index]
        {
            get
            {
                // The as cast yields null rather than throwing when the stored item is not a Node.
                return f()[index] as Node;
            }
            set
            {
                f()[index] = value;
            }
        }

        public int Add(Node node)
        {
            // Returns whatever f().Add returns, unchanged.
            return f().Add(node);
        }

        public void AddRange(Node[] nodes)
        {
            // A null array adds nothing and raises no error, but null elements inside a non-null
            // array are still passed to Add.
            if (nodes == null)
            {
                return;
            }
            foreach (Node node in nodes)
            {
                this.Add(node);
            }
        }

        public void AddRange(NodeList nodes)
        {
            // A null list is ignored the same way; otherwise nodes go through Add one at a time,
            // keeping their order.
            if (nodes == null)
            {
                return;
            }
            foreach (Node node in nodes)
            {
                this.Add(node);
            }
        }

        public void Insert(int index, Node node)
        {
            f().Insert(index, node);
        }

        public void Remove(Node node)
        {
            f().Remove(node);
        }

        public void CopyTo(Node[] array, int index)
        {
            f().CopyTo(array, index);
        }

        public int IndexOf(Node node)
        {
            return f().IndexOf(node);
        }

        public bool Contains(Node node)
        {
            return f().Contains(node);
        }
    }
}
