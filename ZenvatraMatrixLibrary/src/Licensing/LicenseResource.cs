/*
 * Holds a named license resource whose content is either a byte array or text, with an optional
 * source and address, and raises a change notification each time a property really changes.
 * Guarded setters and ReadXml throw once Freeze has set the read-only flag. GetText is computed on
 * demand and cached: it uses the raw text read from XML when no address is set, and otherwise
 * decodes the data as UTF-8. ReadXml fills the fields from an element's attributes and its text
 * content.
 */
using System;
using System.IO;
using System.Text;
using System.Threading;
using System.Xml;

namespace Zenvatra.MatrixLibrary.Licensing
{
	[Serializable]
	internal sealed partial class LicenseResource : IFreezable
	{
		private bool isReadOnly;

		private LicenseNoticeHandler changed;

		private string name;

		private byte[] data;

		private string rawText;

		private bool isText;

		private string text;

		private string source;

		private string address;

		public void AddChanged(LicenseNoticeHandler value)
		{
			LicenseNoticeHandler previous;
			// Lock-free subscribe: the combined delegate is stored only if the field still holds
			// the snapshot; otherwise the loop retries with the value another thread wrote.
			LicenseNoticeHandler current = changed;
			do
			{
				previous = current;
				LicenseNoticeHandler combined = (LicenseNoticeHandler)Delegate.Combine(previous, value);
				current = Interlocked.CompareExchange(ref changed, combined, previous);
			}
			while (current != previous);
		}

		public void RemoveChanged(LicenseNoticeHandler value)
		{
			LicenseNoticeHandler previous;
			LicenseNoticeHandler current = changed;
			do
			{
				previous = current;
				// Same retry loop as AddChanged; removing a handler that is not subscribed leaves
				// the delegate unchanged.
				LicenseNoticeHandler remaining = (LicenseNoticeHandler)Delegate.Remove(previous, value);
				current = Interlocked.CompareExchange(ref changed, remaining, previous);
			}
			while (current != previous);
		}

		private void OnChanged(LicenseNoticeArgs args)
		{
			if (changed != null)
			{
				changed(this, args);
			}
		}

		public LicenseResource()
		{
		}

		public LicenseResource(string name, byte[] data)
		{
			this.name = name;
			this.data = data;
		}

		public string GetName()
		{
			return name;
		}

		public void SetName(string value)
		{
			ThrowIfReadOnly();
			if (name != value)
			{
				name = value;
				OnChanged(new LicenseNoticeArgs("Name", this));
			}
		}

		public void SetData(byte[] value)
		{
			ThrowIfReadOnly();
			// Compares references, so passing the same array after editing its contents raises no
			// event.
			if (!ReferenceEquals(data, value))
			{
				data = value;
				// Clearing the derived fields makes GetText decode the new bytes instead of
				// returning stale text.
				text = null;
				rawText = null;
				address = null;
				source = null;
				OnChanged(new LicenseNoticeArgs("Data", this));
			}
		}

		public bool GetIsText()
		{
			return isText;
		}

		public void SetIsText(bool value)
		{
			ThrowIfReadOnly();
			if (isText != value)
			{
				isText = value;
				OnChanged(new LicenseNoticeArgs("IsText", this));
			}
		}

		public string GetText()
		{
			if (!isText)
			{
				return null;
			}
			if (text == null)
			{
				// Raw text is used only when no address is set; with an address, or without raw
				// text, the bytes are decoded, and null data leaves text null.
				if (address == null && rawText != null)
				{
					text = rawText;
				}
				else if (GetData() != null)
				{
					text = Encoding.UTF8.GetString(GetData());
				}
			}
			return text;
		}

		public void SetText(string value)
		{
			// GetText returns null for a non-text resource, so setting null there raises no event.
			if (value != GetText())
			{
				isText = true;
				data = null;
				rawText = value;
				text = value;
				address = null;
				source = null;
				OnChanged(new LicenseNoticeArgs("Data", this));
			}
		}

		public string GetSource()
		{
			return source;
		}

		public void SetSource(string value)
		{
			ThrowIfReadOnly();
			if (source != value)
			{
				source = value;
				OnChanged(new LicenseNoticeArgs("Source", this));
			}
		}

		public string GetAddress()
		{
			return address;
		}

		public void SetAddress(string value)
		{
			ThrowIfReadOnly();
			if (address != value)
			{
				AddressValidator.Validate(value, true);
				address = value;
				OnChanged(new LicenseNoticeArgs("Address", this));
			}
		}

		public string GetEffectiveAddress()
		{
			// An explicit address takes precedence; source is the fallback.
			if (address != null)
			{
				return address;
			}
			return source;
		}

		public void ReadXml(XmlReader reader)
		{
			Guard.ThrowIfNull(reader, "reader");
			ThrowIfReadOnly();
			data = null;
			rawText = null;
			name = reader.GetAttribute("name");
			source = reader.GetAttribute("source");
			object[] messageArgs;
			// A missing name comes from the source's file name, e.g. source "docs/eula.txt" gives
			// "eula.txt"; with neither attribute, the element is rejected.
			if (name == null)
			{
				if (source == null)
				{
					string messageKey = "E_MissingXmlAttribute";
					messageArgs = new object[2] { "name", reader.Name };
					throw new LicenseException(messageKey, messageArgs);
				}
				name = Path.GetFileName(source);
			}
			string isTextValue = reader.GetAttribute("isText");
			LicenseResource resource = this;
			bool parsedIsText;
			if (isTextValue != null)
			{
				// Only the exact string "true" counts; "True" or "1" yield false.
				parsedIsText = isTextValue == "true";
			}
			else
			{
				parsedIsText = false;
			}
			resource.isText = parsedIsText;
			address = LicenseHelper.NormalizeAddress(reader.GetAttribute("address"));
			rawText = reader.ReadElementString();
			// Empty element content is stored as null, like an absent value.
			if (rawText.Length == 0)
			{
				rawText = null;
			}
		}

		void IFreezable.Freeze()
		{
			// Nothing here clears the flag, so freezing is permanent.
			isReadOnly = true;
		}

		private void ThrowIfReadOnly()
		{
			if (isReadOnly)
			{
				string messageKey = "E_ReadOnlyObject";
				object[] messageArgs = new object[1] { "LicenseResource" };
				throw new LicenseException(messageKey, messageArgs);
			}
		}
	}
}
