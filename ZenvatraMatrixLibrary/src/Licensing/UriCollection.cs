/*
 * Stores URI strings in a list built on ItemCollection. Each incoming element is passed to
 * SchemaParser.ValidateUriSchema in OnValidate. A list can be loaded from one '|'-separated string
 * with AddDelimited or Parse, and written back as one with Join or ToString. StandardSchemes and
 * AllowedSchemes are static arrays of scheme names.
 */
using System;
using System.Collections;
using System.Text;

namespace Zenvatra.MatrixLibrary.Licensing
{
	[Serializable]
	internal sealed class UriCollection : ItemCollection
	{
		#region Default URI scheme lists

		public static readonly string[] StandardSchemes =
		{
			"http",
			"https",
			"file",
			"ftp"
		};

		public static readonly string[] AllowedSchemes =
		{
			"http",
			"asmres",
			"licres",
			"https",
			"file",
			"ftp"
		};

		#endregion

		public UriCollection()
		{
		}

		#region Indexer

		public string this[int index]
		{
			get { return List[index] as string; }
			set { List[index] = value; }
		}

		#endregion

		#region CollectionBase Members

		/// <summary>
		/// The element is checked by SchemaParser.ValidateUriSchema before base validation runs, so
		/// a throw there stops the change.
		/// </summary>
		protected override void OnValidate(CollectionChangeInfo e)
		{
			string schema = e.Element as string;
			SchemaParser.ValidateUriSchema(schema, true);
			base.OnValidate(e);
		}

		public int Add(string uri)
		{
			return List.Add(uri);
		}

		public void AddRange(string[] uris)
		{
			if (uris == null)
				return;
			foreach (string uri in uris)
				Add(uri);
		}

		public void AddDelimited(string list)
		{
			if (list == null || list.Length == 0)
				return;
			// Blank segments are skipped, but other segments are added untrimmed: "a| b" adds "a"
			// and " b".
			string[] sids = list.Split('|');
			foreach (string s in sids)
			{
				if (s.Trim().Length == 0)
					continue;
				this.Add(s);
			}
		}

		public void AddRange(UriCollection uris)
		{
			if (uris == null)
				return;
			foreach (string uri in uris)
				Add(uri);
		}

		public void Insert(int index, string uri)
		{
			List.Insert(index, uri);
		}

		public void Remove(string uri)
		{
			List.Remove(uri);
		}

		public void CopyTo(string[] array, int index)
		{
			List.CopyTo(array, index);
		}

		public int IndexOf(string uri)
		{
			return List.IndexOf(uri);
		}

		public bool Contains(string uri)
		{
			return List.Contains(uri);
		}

		#endregion

		#region String conversion

		public string Join()
		{
			if (Count == 0)
				return null;
			StringBuilder builder = new StringBuilder();
			foreach (string uri in this)
			{
				if (builder.Length > 0)
					builder.Append('|');
				builder.Append(uri);
			}
			return builder.ToString();
		}

		/// <summary>
		/// Creates a <see cref="UriCollection"/> from a delimited list.
		/// </summary>
		public static UriCollection Parse(string list)
		{
			// Unlike AddDelimited, this trims each entry before adding it. It returns null for
			// null or empty input, or when no entry remains.
			if (list == null || list.Length == 0)
				return null;
			string[] uris = list.Split('|');
			UriCollection c = new UriCollection();
			foreach (string s in uris)
			{
				string trimmed = s.Trim();
				SchemaParser.ValidateUriSchema(trimmed, true);
				if (trimmed.Length == 0)
					continue;
				c.Add(trimmed);
			}

			if (c.Count == 0)
				return null;
			return c;
		}

		#endregion

		/// <summary>
		/// Identical to Join, so an empty collection yields null.
		/// </summary>
		public override string ToString()
		{
			return Join();
		}
	}
}
