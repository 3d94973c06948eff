/*
 * Holds drop-shadow settings (offsets, color, an opacity of 0 to 255, blur and visibility), raises
 * Changed whenever a property is set, and round-trips the settings through a compact XML element.
 * The defaults are offsets of 1, black, opacity 64, blur 3 and visible. ResetDefaults,
 * HasNonDefaults, WriteXml and ReadXml each hard-code these same values, so changing one default
 * means changing all four. WriteXml writes nothing when every value is a default and otherwise
 * writes only the attributes that differ; ReadXml puts any absent attribute back to its default.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Xml;

namespace Zenvatra.MatrixLibrary.Licensing
{
	[TypeConverter(typeof(ExpandableObjectConverter))]
	[Serializable]
	internal sealed class Shadow
	{
		private bool visible;

		private int offsetY;

		private int offsetX;

		private Color color;

		private int opacity;

		private int blur;

		/// <summary>
		/// Raised after every property setter, even when the value is unchanged; ReadXml and
		/// ResetDefaults assign the fields directly and do not raise it.
		/// </summary>
		public event EventHandler Changed;

		private void OnChanged(EventArgs e)
		{
			EventHandler handler = Changed;
			if (handler != null)
			{
				handler(this, e);
			}
		}

		public Shadow()
		{
			ResetDefaults();
		}

		/// <summary>
		/// Copies through the setters, so Opacity is range-checked again; shadow must not be null.
		/// </summary>
		public Shadow(Shadow shadow)
		{
			OffsetX = shadow.OffsetX;
			OffsetY = shadow.OffsetY;
			Color = shadow.Color;
			Opacity = shadow.Opacity;
			Blur = shadow.Blur;
			Visible = shadow.Visible;
		}

		public bool Visible
		{
			get
			{
				return visible;
			}
			set
			{
				visible = value;
				OnChanged(EventArgs.Empty);
			}
		}

		public int OffsetY
		{
			get
			{
				return offsetY;
			}
			set
			{
				offsetY = value;
				OnChanged(EventArgs.Empty);
			}
		}

		public int OffsetX
		{
			get
			{
				return offsetX;
			}
			set
			{
				offsetX = value;
				OnChanged(EventArgs.Empty);
			}
		}

		public Color Color
		{
			get
			{
				return color;
			}
			set
			{
				color = value;
				OnChanged(EventArgs.Empty);
			}
		}

		public int Opacity
		{
			get
			{
				return opacity;
			}
			set
			{
				// Accepts 0 to 255 inclusive, so 256 or -1 throws.
				if (value < 0 || value > 255)
				{
					throw new ArgumentOutOfRangeException("value");
				}
				opacity = value;
				OnChanged(EventArgs.Empty);
			}
		}

		public int Blur
		{
			get
			{
				return blur;
			}
			set
			{
				blur = value;
				OnChanged(EventArgs.Empty);
			}
		}

		public override string ToString()
		{
			return "";
		}

		public bool WriteXml(XmlWriter writer, ActivationPhase signing)
		{
			Guard.ThrowIfNull(writer, "writer");
			// When every value is a default, no element is written and the call still reports
			// success.
			if (!HasNonDefaults())
			{
				return true;
			}
			writer.WriteStartElement("Shadow");
			// Only differing attributes are written: for example, opacity 128 with everything else
			// at its default yields <Shadow o="128" />.
			if (offsetX != 1)
			{
				writer.WriteAttributeString("ox", XmlConvert.ToString(offsetX));
			}
			if (offsetY != 1)
			{
				writer.WriteAttributeString("oy", XmlConvert.ToString(offsetY));
			}
			if (color != Color.Black)
			{
				writer.WriteAttributeString("c", GraphicsHelper.ToHexString(color));
			}
			if (opacity != 64)
			{
				writer.WriteAttributeString("o", XmlConvert.ToString(opacity));
			}
			if (blur != 3)
			{
				writer.WriteAttributeString("s", XmlConvert.ToString(blur));
			}
			// Visibility is written only when it is false, as the text "false", which is what
			// ReadXml checks for.
			if (!visible)
			{
				writer.WriteAttributeString("v", XmlConvert.ToString(visible));
			}
			writer.WriteEndElement();
			return true;
		}

		public bool ReadXml(XmlReader reader)
		{
			Guard.ThrowIfNull(reader, "reader");
			// Returns false without moving the reader when it is positioned on another element.
			if (reader.Name != "Shadow")
			{
				return false;
			}
			string value = reader.GetAttribute("ox");
			if (value != null)
			{
				offsetX = LicenseHelper.bfo(value);
			}
			else
			{
				offsetX = 1;
			}
			value = reader.GetAttribute("oy");
			if (value != null)
			{
				offsetY = LicenseHelper.bfo(value);
			}
			else
			{
				offsetY = 1;
			}
			value = reader.GetAttribute("c");
			if (value != null)
			{
				color = GraphicsHelper.ParseHexColor(value);
			}
			else
			{
				color = Color.Black;
			}
			value = reader.GetAttribute("o");
			if (value != null)
			{
				opacity = LicenseHelper.bfo(value);
			}
			else
			{
				opacity = 64;
			}
			value = reader.GetAttribute("s");
			if (value != null)
			{
				blur = LicenseHelper.bfo(value);
			}
			else
			{
				blur = 3;
			}
			// Only the exact text "false" hides the shadow; an absent attribute or any other value
			// leaves it visible.
			visible = reader.GetAttribute("v") != "false";
			// The element is consumed, as the Skin that reads it expects.
			reader.Skip();
			return true;
		}

		public bool HasNonDefaults()
		{
			if (offsetY != 1 || offsetX != 1 || color != Color.Black || opacity != 64 || blur != 3 || !visible)
			{
				return true;
			}
			return false;
		}

		public void ResetDefaults()
		{
			opacity = 64;
			offsetX = 1;
			offsetY = 1;
			color = Color.Black;
			blur = 3;
			visible = true;
		}
	}
}
