using System;
using System.Collections;
using System.Drawing;
using System.Xml;
using System.ComponentModel;
using System.Threading;

namespace Zenvatra.MatrixLibrary.Licensing
{
	/// <summary>
	/// A set of colors, images, and other properties that can be applied
	/// to a control.
	/// </summary>
	[Serializable]
	internal sealed class Theme : IFreezable
	{
		private LicenseNoticeHandler changed;

		/// <summary>
		/// Adds a handler that is notified when the theme changes.
		/// </summary>
		public void AddChanged(LicenseNoticeHandler value)
		{
			LicenseNoticeHandler original;
			LicenseNoticeHandler newValue;

			// Delegates are immutable, so this builds a new combined list and publishes it with
			// CompareExchange. If another thread swapped the field in between, the loop retries so
			// neither addition is lost.
			do
			{
				original = changed;
				newValue = (LicenseNoticeHandler)Delegate.Combine(original, value);
			} while (Interlocked.CompareExchange(ref changed, newValue, original) != original);
		}

		/// <summary>
		/// Removes a handler that is notified when the theme changes.
		/// </summary>
		public void RemoveChanged(LicenseNoticeHandler value)
		{
			LicenseNoticeHandler original;
			LicenseNoticeHandler newValue;

			// This uses the same retry loop as AddChanged. Removing a handler that is not in the
			// list leaves the list unchanged.
			do
			{
				original = changed;
				newValue = (LicenseNoticeHandler)Delegate.Remove(original, value);
			} while (Interlocked.CompareExchange(ref changed, newValue, original) != original);
		}

		private void OnChanged(LicenseNoticeArgs e)
		{
			// While any BeginUpdate is still open, notices are dropped rather than queued;
			// EndUpdate sends one Refresh in their place.
			if (changed != null && updateCount == 0)
			{
				changed(this, e);
			}
		}

		private readonly PropertyTable properties = new PropertyTable();
		private readonly ColorTable colors = new ColorTable();
		private ImageTable images = new ImageTable();
		private ControlSkin buttonSkin;
		private int updateCount;
		private bool readOnly = false;

		public Theme()
		{
			((IThemeTable)properties).AddChanged(new LicenseNoticeHandler(this.OnPropertiesChanged));
			colors.AddChanged(new LicenseNoticeHandler(OnColorsChanged));
			images.AddChanged(new LicenseNoticeHandler(this.OnImagesChanged));
		}

		private void OnPropertiesChanged(object sender, LicenseNoticeArgs e)
		{
			// The same args object travels upward. The sender is stacked so a listener can trace
			// the path, and Name is overwritten with this theme's category.
			e.Senders.Push(sender);
			e.Name = "Properties";
			OnChanged(e);
		}

		private void OnColorsChanged(object sender, LicenseNoticeArgs e)
		{
			e.Senders.Push(sender);
			e.Name = "Colors";
			OnChanged(e);
		}

		private void OnImagesChanged(object sender, LicenseNoticeArgs e)
		{
			e.Senders.Push(sender);
			e.Name = "Images";
			OnChanged(e);
		}

		/// <summary>
		/// Initializes a new instance of the Theme class based on the specfied base color.
		/// </summary>
		/// <param name="baseColor">The color to assign to the Base key,
		/// plus other colors based on the visual fusion algorithm.</param>
		public Theme(Color baseColor) : this()
		{
			SetBaseColor(baseColor, true);
		}

		/// <summary>
		/// Initializes a new instance of the Theme class as a copy of the specified theme
		/// and optionally applying a new base color.
		/// </summary>
		/// <param name="theme">The theme to copy.</param>
		/// <param name="newBase">Optional base color, or Empty.</param>
		public Theme(Theme theme, Color newBase) : this()
		{
			foreach(DictionaryEntry de in theme.colors.GetEntries())
				this.colors.GetEntries().Add(de.Key, de.Value);

			foreach(DictionaryEntry de in theme.properties.GetEntries())
				this.properties.GetEntries().Add(de.Key, de.Value);

			foreach(DictionaryEntry de in theme.images.GetEntries())
				this.images.GetEntries().Add(de.Key, de.Value);

			if (theme.buttonSkin != null)
			{
				this.buttonSkin = new ControlSkin(theme.buttonSkin);
				this.buttonSkin.AddChangedHandler(new EventHandler(this.OnSkinChanged));
			}

			// Color.Empty means keep the copied colors. FromArgb(0) is not equal to Empty and
			// would still be applied.
			if (newBase != Color.Empty)
				SetBaseColor(newBase, true);
		}

		/// <summary>
		/// Gets the collection of properties associated with this theme.
		/// </summary>
		public PropertyTable Properties
		{
			get
			{
				return properties;
			}
		}

		/// <summary>
		/// Gets the collection of colors associated with this theme.
		/// </summary>
		public ColorTable Colors
		{
			get
			{
				return colors;
			}
		}

		/// <summary>
		/// Gets or sets the theme's visual skin for a button.
		/// </summary>
		public ControlSkin ButtonSkin
		{
			get
			{
				return this.buttonSkin;
			}
			set
			{
				if (readOnly)
					throw new InvalidOperationException(ResourceText.GetString("E_ReadOnlyObject", "Theme"));

				// Detaching stops the old skin from raising notices on this theme. A new delegate
				// for the same method and target compares equal, so Remove finds it.
				if (this.buttonSkin != null)
					this.buttonSkin.RemoveChangedHandler(new EventHandler(OnSkinChanged));

				this.buttonSkin = value;
				
				if (value != null)
					this.buttonSkin.AddChangedHandler(new EventHandler(OnSkinChanged));
			}
		}

		private void OnSkinChanged(object sender, EventArgs e)
		{
			OnChanged(new LicenseNoticeArgs("ButtonSkin", this));
		}

		/// <summary>
		/// Gets the list of images added to this theme.
		/// </summary>
		public ImageTable Images
		{
			get
			{
				return images;
			}
		}

		/// <summary>
		/// Disables automatically notifying control that theme has changed.
		/// </summary>
		public void BeginUpdate()
		{
			Interlocked.Increment(ref updateCount);
		}

		/// <summary>
		/// Re-enables automatically notifying controls that theme has changed and notifies
		/// any controls that are configured to automatically assign Theme.
		/// </summary>
		public void EndUpdate()
		{
			// Updates nest. For example, Begin, Begin, End leaves the count at 1 and sends
			// nothing; the next End reaches 0 and sends a single Refresh notice for "[ALL]".
			int value = Interlocked.Decrement(ref updateCount);
			if (value < 0)
				throw new InvalidOperationException(ResourceText.GetString("E_UnbalancedUpdate"));
			if (value == 0)
				OnChanged(new LicenseNoticeArgs("Theme", this, "[ALL]", CollectionChangeAction.Refresh));
		}

		/// <summary>
		/// Assigns properties of the Color class to the object, using the
		/// specified color as a base color.
		/// </summary>
		/// <param name="color">The color to assign to the Base key, plus other
		///	colors based on the visual fusion algorithm.</param>
		/// <param name="overwriteExisting">True to overwrite existing
		/// entries, or False to only add new entries.</param>
		public void SetBaseColor(Color color, bool overwriteExisting)
		{
			colors.SetBaseColor(color, overwriteExisting);
		}

		/// <summary>
		/// Helper function to recursively make everything within the object immutable.
		/// </summary>
		public void Freeze()
		{
			properties.Freeze();
			colors.Freeze();
			images.Freeze();
			
			if (this.buttonSkin != null)
				this.buttonSkin.MakeReadOnly();
			
			// The flag is set last. Only ButtonSkin and ReadXml check it here; the tables enforce
			// their own freezing.
			this.readOnly = true;
		}

		/// <summary>
		/// Writes the current theme out to an XML document.
		/// </summary>
		/// <param name="writer">A valid XmlWriter.</param>
		/// <param name="signing">The current activation phase.</param>
		/// <returns>Always true.</returns>
		public bool WriteXml(XmlWriter writer, ActivationPhase signing)
		{
			Guard.ThrowIfNull(writer, "writer");

			// A theme with no content writes nothing, not even an empty Theme element.
			if (!HasContent())
				return true;

			writer.WriteStartElement("Theme");
			colors.WriteXml(writer, signing);
			properties.WriteXml(writer, signing);
			images.WriteXml(writer, signing);

			if (this.buttonSkin != null)
				this.buttonSkin.WriteXml(writer, signing);

			writer.WriteEndElement();
			return true;
		}

		public bool HasContent()
		{
			if (colors.HasContent())
				return true;

			if (properties.HasContent())
				return true;

			if (images.HasContent())
				return true;

			if (this.buttonSkin != null && this.buttonSkin.HasSettings(true))
				return true;

			return false;
		}

		/// <summary>
		/// Loads a theme contained within an XML reader.
		/// </summary>
		/// <param name="reader">A valid XmlReader object.</param>
		/// <returns>True if a valid theme was found, otherwise False</returns>
		public bool ReadXml(XmlReader reader)
		{
			if (readOnly)
				throw new InvalidOperationException(ResourceText.GetString("E_ReadOnlyObject", "Theme"));

			// Loading replaces all content. The old skin is unhooked and every table is cleared
			// first, so returning false midway leaves only what was read so far.
			if (this.buttonSkin != null)
				this.buttonSkin.RemoveChangedHandler(new EventHandler(this.OnSkinChanged));

			this.buttonSkin = null;

			colors.GetEntries().Clear();
			properties.GetEntries().Clear();
			images.GetEntries().Clear();

			reader.MoveToContent();
			// An empty or differently named element still consumes one node and returns true, with
			// the base color defaulted below.
			if (reader.Name == "Theme" && !reader.IsEmptyElement)
			{
				reader.Read();

				while (!reader.EOF)
				{
					reader.MoveToContent();
					// Each child reader must consume its own element. Unknown elements are skipped
					// whole.
					if (reader.IsStartElement())
					{
						switch (reader.Name)
						{
							case "Colors":
								if (!colors.ReadXml(reader))
									return false;
								break;

							case "Images":
								if (!images.ReadXml(reader))
									return false;
								break;

							case "Properties":
								if (!properties.ReadXml(reader))
									return false;
								break;

							case "Skin":
								this.buttonSkin = new ControlSkin();
								if (!this.buttonSkin.ReadXml(reader))
									return false;
								this.buttonSkin.AddChangedHandler(new EventHandler(this.OnSkinChanged));
								break;

							default:
								reader.Skip();
								break;
						}
					}
					else
					{
						// The first node that is not a start element ends the children; reading
						// past it leaves the reader after the Theme element.
						reader.Read();
						break;
					}
				}
			}
			else
				reader.Read();

			// A loaded Base is reapplied without overwriting, so derived colors the XML lacks are
			// filled in and saved ones are kept. With no Base at all, DefaultBaseColor is used.
			Color color = colors.GetColor("Base");
			if (color == Color.Empty)
				colors.SetBaseColor(DefaultBaseColor, false);
			else
				colors.SetBaseColor(color, false);

			return true;
		}

		/// <summary>
		/// This is used when loaded XML has no Base color.
		/// </summary>
		public static readonly Color DefaultBaseColor = Color.FromArgb(0x00, 0x66, 0xCC);
	}
}
