/*
 * Event data that names a change and the element it concerns, and for collection changes also the
 * item and the action taken. Every field can be reassigned except the history stack.
 */
using System;
using System.Collections;
using System.ComponentModel;

namespace Zenvatra.MatrixLibrary.Licensing
{
	internal class LicenseNoticeArgs : EventArgs
	{
		private string name;
		private object element;
		private object item;
		private CollectionChangeAction action;
		/// <summary>
		/// Each instance creates its own stack and never replaces it, so History always returns
		/// that same stack.
		/// </summary>
		private Stack history = new Stack();
		/// <summary>
		/// Item stays null and Action keeps its default value.
		/// </summary>
		public LicenseNoticeArgs(string name, object element)
		{
			this.name = name;
			this.element = element;
		}

		public LicenseNoticeArgs(string name, object element, object item, CollectionChangeAction action)
		{
			this.name = name;
			this.element = element;
			this.item = item;
			this.action = action;
		}

		public string Name
		{
			get
			{
				return name;
			}
			set
			{
				name = value;
			}
		}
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
		public object Item
		{
			get
			{
				return item;
			}
			set
			{
				item = value;
			}
		}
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
		public Stack History
		{
			get
			{
				return history;
			}
		}
	}
}
