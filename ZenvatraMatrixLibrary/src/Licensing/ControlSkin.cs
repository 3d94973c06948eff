/*
 * Holds one skin's settings and raises ChangedHandler whenever a setter runs or the nested Shadow
 * reports a change. The settings are a line colour, four border widths, five ActivationMode
 * styles, two offsets, two scales, a background image with its URL or cached base64 text, and a
 * shadow bitmap. WriteXml writes a "Skin" element that carries only the values differing from
 * their defaults, using HasSettings to decide whether anything is written at all. ReadXml first
 * sets every attribute-backed field either to its attribute value or to the same default, so
 * omitted attributes round-trip. The copy constructor shares the bitmaps but builds a new Shadow.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;


using System.IO;
using System.Resources;
using System.Threading;
using System.Xml;


namespace Zenvatra.MatrixLibrary.Licensing
{
    #region ControlSkin

    [Serializable()]
    [TypeConverter(typeof(ExpandableObjectConverter))]
    internal sealed class ControlSkin
    {

        #region /// Internal Events and Attributes...

        /// <summary>
        /// Backing delegate for ChangedHandler. It is updated only through the lock-free add and
        /// remove accessors below.
        /// </summary>
        EventHandler eventHandlerChanged;

        public event EventHandler ChangedHandler
        {
            // Combines the handler with the delegate currently seen. CompareExchange publishes the
            // result only if the field still holds that delegate; otherwise the loop retries with
            // the newly observed value, so concurrent subscribers are not lost.
            add
            {
                EventHandler existingDelegate;
                EventHandler initialDelegate = eventHandlerChanged;
                EventHandler combinedDelegate;

                do
                {
                    existingDelegate = initialDelegate;
                    combinedDelegate = (EventHandler)Delegate.Combine(existingDelegate, value);
                    initialDelegate = Interlocked.CompareExchange(ref eventHandlerChanged, combinedDelegate, existingDelegate);
                } while ((object)initialDelegate != (object)existingDelegate);
            }
            remove
            {
                EventHandler existingDelegate;
                EventHandler initialDelegate = eventHandlerChanged;
                EventHandler combinedDelegate;

                do
                {
                    existingDelegate = initialDelegate;
                    combinedDelegate = (EventHandler)Delegate.Remove(existingDelegate, value);
                    initialDelegate = Interlocked.CompareExchange(ref eventHandlerChanged, combinedDelegate, existingDelegate);
                } while ((object)initialDelegate != (object)existingDelegate);
            }
        }

        /// <summary>
        /// Raises the event with this skin as sender. It does nothing when there are no
        /// subscribers.
        /// </summary>
        void OnChanged(EventArgs e)
        {
            if (eventHandlerChanged != null)
            {
                eventHandlerChanged(this, e);
            }
        }

        // *****************************************

        bool locked;
        /// <summary>
        /// Background image. isrc caches its base64 PNG text and urlSource holds the URL it was
        /// loaded from. The Image setter clears both, so neither can describe an older bitmap.
        /// </summary>
        Bitmap bitmapBackground;
        string isrc;
        string urlSource;
        Bitmap bitmapShadow;

        ActivationMode bsTop;
        ActivationMode bsBottom;
        ActivationMode bsRight;
        ActivationMode bsLeft;
        ActivationMode bsCorner;
        int offsetX;
        int offsetY;

        Color colorText = Color.Black;
        int borderWidthLeft = 1;
        int borderWidthRight = 1;
        int borderWidthTop = 1;
        int borderWidthBottom = 1;
        /// <summary>
        /// Backing fields for ScaleY and ScaleX, both defaulting to 1.
        /// </summary>
        int shadowOffsetY = 1;
        int shadowOffsetX = 1;

        /// <summary>
        /// The nested Shadow settings. The constructors and the Children setter keep
        /// Children_Changed subscribed to whichever instance is current.
        /// </summary>
        Shadow children = new Shadow();


        #endregion

        #region /// Public Methods...

        public ControlSkin()
        {
            children.Changed += new EventHandler(Children_Changed);
        }

        /// <summary>
        /// Copies every setting. The bitmaps are shared by reference rather than duplicated, and
        /// locked is not copied, so the copy starts unlocked.
        /// </summary>
        public ControlSkin(ControlSkin skin)
        {
            this.shadowOffsetY = skin.shadowOffsetY;
            this.shadowOffsetX = skin.shadowOffsetX;
            this.borderWidthBottom = skin.borderWidthBottom;
            this.borderWidthTop = skin.borderWidthTop;
            this.borderWidthRight = skin.borderWidthRight;
            this.borderWidthLeft = skin.borderWidthLeft;
            this.bsBottom = skin.bsBottom;
            this.bsRight = skin.bsRight;
            this.bsTop = skin.bsTop;
            this.bsLeft = skin.bsLeft;
            this.bsCorner = skin.bsCorner;
            this.colorText = skin.colorText;
            this.offsetX = skin.offsetX;
            this.offsetY = skin.offsetY;
            this.bitmapShadow = skin.bitmapShadow;
            this.bitmapBackground = skin.bitmapBackground;
            this.urlSource = skin.urlSource;
            this.isrc = skin.isrc;
            // Detaches from the Shadow created by the field initializer before replacing it with a
            // copy of the source skin's Shadow. Removing a new delegate works because delegates
            // with the same target and method compare equal.
            children.Changed -= new EventHandler(Children_Changed);
            children = new Shadow(skin.Children);
            children.Changed += new EventHandler(Children_Changed);
        }

        void Children_Changed(object sender, EventArgs e)
        {
            OnChanged(e);
        }

        #endregion

        #region /// Public Properties...
        /// <summary>
        /// Set only through MakeReadOnly or SetReadOnly. The setters in this class do not consult
        /// it.
        /// </summary>
        public bool Locked
        {
            get
            {
                return locked;
            }
        }

        #region Image Attributes

        [System.ComponentModel.DefaultValue(null)]
        public Bitmap Image
        {
            get
            {
                return bitmapBackground;
            }
            set
            {
                // Clearing isrc and urlSource makes WriteXml encode the new bitmap inline instead
                // of writing a stale cache or URL. The event is raised even when the same bitmap
                // is assigned again.
                bitmapBackground = value;
                isrc = null;
                urlSource = null;
                OnChanged(EventArgs.Empty);
            }
        }

        [System.ComponentModel.DefaultValue(null)]
        public Bitmap Shadow
        {
            get
            {
                return bitmapShadow;
            }
            set
            {
                bitmapShadow = value;
                OnChanged(EventArgs.Empty);
            }
        }
        #endregion

        #region LineColor Attribute

        [System.ComponentModel.DefaultValue(typeof(Color), "Black")]
        public Color LineColor
        {
            get
            {
                return colorText;
            }
            set
            {
                // Unlike the other setters, this one raises Changed only when the colour actually
                // differs.
                if (colorText != value)
                {
                    colorText = value;
                    OnChanged(EventArgs.Empty);
                }
            }
        }
        #endregion

        #region Width Attributes

        /// <summary>
        /// Reads and writes the left border width, which is serialized as "elw". Values below 1
        /// throw, which matches the default of 1 that WriteXml omits.
        /// </summary>
        [System.ComponentModel.DefaultValue(1)]
        public int LineWidth
        {
            get
            {
                return borderWidthLeft;
            }
            set
            {
                if (value < 1)
                {
                    throw new ArgumentOutOfRangeException("value");
                }
                borderWidthLeft = value;
                OnChanged(EventArgs.Empty);
            }
        }

        /// <summary>
        /// Like LineWidth, the right, top and bottom widths reject values below 1 and serialize as
        /// "erw", "eth" and "ebh".
        /// </summary>
        [System.ComponentModel.DefaultValue(1)]
        public int RightWidth
        {
            get
            {
                return borderWidthRight;
            }
            set
            {
                if (value < 1)
                {
                    throw new ArgumentOutOfRangeException("value");
                }
                borderWidthRight = value;
                OnChanged(EventArgs.Empty);
            }
        }

        [System.ComponentModel.DefaultValue(1)]
        public int TopWidth
        {
            get
            {
                return borderWidthTop;
            }
            set
            {
                if (value < 1)
                {
                    throw new ArgumentOutOfRangeException("value");
                }
                borderWidthTop = value;
                OnChanged(EventArgs.Empty);
            }
        }

        [System.ComponentModel.DefaultValue(1)]
        public int BottomHeight
        {
            get
            {
                return borderWidthBottom;
            }
            set
            {
                if (value < 1)
                {
                    throw new ArgumentOutOfRangeException("value");
                }
                borderWidthBottom = value;
                OnChanged(EventArgs.Empty);
            }
        }
        #endregion

        #region Style Attributes

        /// <summary>
        /// Any ActivationMode value is accepted without validation. It is serialized as its integer
        /// value and written only when that integer is nonzero.
        /// </summary>
        [System.ComponentModel.DefaultValue(ActivationMode.None)]
        public ActivationMode TopStyle
        {
            get
            {
                return bsTop;
            }
            set
            {
                bsTop = value;
                OnChanged(EventArgs.Empty);
            }
        }

        [System.ComponentModel.DefaultValue(ActivationMode.None)]
        public ActivationMode BottomStyle
        {
            get
            {
                return bsBottom;
            }
            set
            {
                bsBottom = value;
                OnChanged(EventArgs.Empty);
            }
        }

        [System.ComponentModel.DefaultValue(ActivationMode.None)]
        public ActivationMode RightStyle
        {
            get
            {
                return bsRight;
            }
            set
            {
                bsRight = value;
                OnChanged(EventArgs.Empty);
            }
        }

        [System.ComponentModel.DefaultValue(ActivationMode.None)]
        public ActivationMode LeftStyle
        {
            get
            {
                return bsLeft;
            }
            set
            {
                bsLeft = value;
                OnChanged(EventArgs.Empty);
            }
        }

        [System.ComponentModel.DefaultValue(ActivationMode.None)]
        public ActivationMode CornerStyle
        {
            get
            {
                return bsCorner;
            }
            set
            {
                bsCorner = value;
                OnChanged(EventArgs.Empty);
            }
        }

        #endregion

        #region Offset/Scale Attributes

        /// <summary>
        /// Offsets accept any integer, including negatives, and are omitted from XML when 0.
        /// </summary>
        [System.ComponentModel.DefaultValue(0)]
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

        [System.ComponentModel.DefaultValue(0)]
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

        /// <summary>
        /// Backed by shadowOffsetY and serialized as "doy". There is no range check, so zero and
        /// negatives are stored as given.
        /// </summary>
        [System.ComponentModel.DefaultValue(1)]
        public int ScaleY
        {
            get
            {
                return shadowOffsetY;
            }
            set
            {
                shadowOffsetY = value;
                OnChanged(EventArgs.Empty);
            }
        }

        [System.ComponentModel.DefaultValue(1)]
        public int ScaleX
        {
            get
            {
                return shadowOffsetX;
            }
            set
            {
                shadowOffsetX = value;
                OnChanged(EventArgs.Empty);
            }
        }

        #endregion

        #region Children Attribute
        public Shadow Children
        {
            get
            {
                return children;
            }
            // Unhooks the old Shadow before replacing it and substitutes a fresh Shadow for null,
            // so children is never null for the other members. Assigning a new Shadow does not
            // itself raise Changed.
            set
            {
                if (children != null)
                {
                    children.Changed -= new System.EventHandler(this.Children_Changed);
                }
                if (value == null)
                {
                    value = new Shadow();
                }
                this.children = value;
                this.children.Changed += new System.EventHandler(this.Children_Changed);
            }
        }
        #endregion

        #endregion

        /// <summary>
        /// ShouldSerializeChildren and ResetChildren follow the ShouldSerializeX/ResetX pattern
        /// that component-model tools find by reflection for the Children property. WriteXml and
        /// HasSettings call ShouldSerializeChildren directly as well.
        /// </summary>
        private bool ShouldSerializeChildren()
        {
            return this.children.HasNonDefaults();
        }

        private void ResetChildren()
        {
            this.children.ResetDefaults();
        }

        /// <summary>
        /// Returns an empty string, so any text display of a skin, such as a property grid's value
        /// cell, is blank.
        /// </summary>
        public override string ToString()
        {
            return string.Empty;
        }

        #region XML Serialisation

        // write to an xml stream
        public bool WriteXml(XmlWriter writer, ActivationPhase signing)
        {
            // Returns false and writes nothing when every setting and the Shadow are at their
            // defaults, so a caller can omit the element entirely.
            Guard.ThrowIfNull(writer, "writer");

            if (!this.HasSettings(true))
            {
                return false;
            }

            writer.WriteStartElement("Skin");
            // Checking HasSettings(false) skips the attribute block when only the Shadow differs.
            // Each attribute is written only when it differs from the default that ReadXml
            // restores for a missing attribute; for example, borderWidthLeft 3 writes elw="3",
            // while 1 writes nothing.
            if (this.HasSettings(false))
            {
                if (this.colorText != Color.Black)
                    writer.WriteAttributeString("tc", GraphicsHelper.ToHexString(colorText));
                if (this.borderWidthLeft != 1)
                    writer.WriteAttributeString("elw", XmlConvert.ToString(borderWidthLeft));
                if (this.borderWidthRight != 1)
                    writer.WriteAttributeString("erw", XmlConvert.ToString(borderWidthRight));
                if (this.borderWidthTop != 1)
                    writer.WriteAttributeString("eth", XmlConvert.ToString(borderWidthTop));
                if (this.borderWidthBottom != 1)
                    writer.WriteAttributeString("ebh", XmlConvert.ToString(borderWidthBottom));
                if (this.bsLeft != 0)
                    writer.WriteAttributeString("els", XmlConvert.ToString((int)bsLeft));
                if (this.bsRight != 0)
                    writer.WriteAttributeString("ers", XmlConvert.ToString((int)bsRight));
                if (this.bsTop != 0)
                    writer.WriteAttributeString("ets", XmlConvert.ToString((int)bsTop));
                if (this.bsBottom != 0)
                    writer.WriteAttributeString("ebs", XmlConvert.ToString((int)bsBottom));
                if (this.bsCorner != 0)
                    writer.WriteAttributeString("ecs", XmlConvert.ToString((int)bsCorner));
                if (this.offsetX != 0)
                    writer.WriteAttributeString("ox", XmlConvert.ToString(offsetX));
                if (this.offsetY != 0)
                    writer.WriteAttributeString("oy", XmlConvert.ToString(offsetY));
                if (this.shadowOffsetX != 1)
                    writer.WriteAttributeString("dox", XmlConvert.ToString(shadowOffsetX));
                if (this.shadowOffsetY != 1)
                    writer.WriteAttributeString("doy", XmlConvert.ToString(shadowOffsetY));

                // A URL takes precedence; otherwise the bitmap is written as inline base64 content.
                if (urlSource != null || bitmapBackground != null)
                {
                    // When a URL is set, only the url attribute is written. Otherwise the bitmap
                    // is written as base64 PNG text, which is encoded once and cached in isrc so
                    // later writes reuse it. The MemoryStream capacity of width × height bytes is
                    // only an initial size.
                    writer.WriteStartElement("Image");
                    if (urlSource != null)
                        writer.WriteAttributeString("url", urlSource);
                    if (urlSource == null)
                    {
                        if (isrc == null)
                        {
                            using (MemoryStream strm = new MemoryStream(bitmapBackground.Width * bitmapBackground.Height))
                            {
                                bitmapBackground.Save(strm, System.Drawing.Imaging.ImageFormat.Png);
                                isrc = Convert.ToBase64String(strm.ToArray());
                            }
                        }
                        writer.WriteString(isrc);
                    }
                    writer.WriteEndElement();
                }
            }
            // The Shadow becomes a nested element, with the signing value passed through
            // unchanged.
            if (ShouldSerializeChildren())
            {
                this.children.WriteXml(writer, signing);
            }
            writer.WriteEndElement();
            return true;
        }

        /// <summary>
        /// The default checks here must stay in step with the per-attribute conditions in WriteXml.
        /// With includeChildren false, the Shadow is ignored.
        /// </summary>
        public bool HasSettings(bool includeChildren)
        {
            if((this.colorText != Color.Black) ||
                (this.borderWidthLeft != 1) ||
                (this.borderWidthRight != 1) ||
                (this.borderWidthTop != 1) ||
                (this.borderWidthBottom != 1) ||
                (this.bsLeft != 0) ||
                (this.bsRight != 0) ||
                (this.bsTop != 0) ||
                (this.bsBottom != 0) ||
                (this.bsCorner != 0) ||
                (this.offsetX != 0) ||
                (this.offsetY != 0) ||
                (this.shadowOffsetX != 1) ||
                (this.shadowOffsetY != 1) ||
                urlSource != null ||
                bitmapBackground != null)
            {
                return true;
            }
            // Children count only when requested. WriteXml passes false to decide whether the
            // attribute and Image block are needed.
            if (includeChildren && ShouldSerializeChildren())
            {
                return true;
            }

            return false;
        }

        // read from an xml stream
        public bool ReadXml(XmlReader reader)
        {
            Guard.ThrowIfNull(reader, "reader");
            // Accepts only a reader positioned on a Skin element. Any other element returns false
            // without moving the reader.
            if (reader.Name != "Skin")
            {
                return false;
            }

            string attrib;

            // Every attribute falls back to its default when absent, so values from an earlier
            // state do not survive a read. Fields are assigned directly, which bypasses the
            // setters: no Changed event is raised, and widths are not checked against the setters'
            // lower bound of 1.
            attrib = reader.GetAttribute("tc");
            if (attrib != null)
                this.colorText = GraphicsHelper.ParseHexColor(attrib);
            else
                this.colorText = Color.Black;

            attrib = reader.GetAttribute("elw");
            if (attrib != null)
                this.borderWidthLeft = LicenseHelper.StringToInt(attrib);
            else
                this.borderWidthLeft = 1;

            attrib = reader.GetAttribute("erw");
            if (attrib != null)
                this.borderWidthRight = LicenseHelper.StringToInt(attrib);
            else
                this.borderWidthRight = 1;

            attrib = reader.GetAttribute("eth");
            if (attrib != null)
                this.borderWidthTop = LicenseHelper.StringToInt(attrib);
            else
                this.borderWidthTop = 1;

            attrib = reader.GetAttribute("ebh");
            if (attrib != null)
                this.borderWidthBottom = LicenseHelper.StringToInt(attrib);
            else
                this.borderWidthBottom = 1;

            attrib = reader.GetAttribute("els");
            if (attrib != null)
                this.bsLeft = (ActivationMode)LicenseHelper.StringToInt(attrib);
            else
                this.bsLeft = ActivationMode.None;

            attrib = reader.GetAttribute("ers");
            if (attrib != null)
                this.bsRight = (ActivationMode)LicenseHelper.StringToInt(attrib);
            else
                this.bsRight = ActivationMode.None;

            attrib = reader.GetAttribute("ets");
            if (attrib != null)
                this.bsTop = (ActivationMode)LicenseHelper.StringToInt(attrib);
            else
                this.bsTop = ActivationMode.None;

            attrib = reader.GetAttribute("ebs");
            if (attrib != null)
                this.bsBottom = (ActivationMode)LicenseHelper.StringToInt(attrib);
            else
                this.bsBottom = ActivationMode.None;

            attrib = reader.GetAttribute("ecs");
            if (attrib != null)
                this.bsCorner = (ActivationMode)LicenseHelper.StringToInt(attrib);
            else
                this.bsCorner = ActivationMode.None;

            attrib = reader.GetAttribute("ox");
            if (attrib != null)
                this.offsetX = LicenseHelper.StringToInt(attrib);
            else
                this.offsetX = 0;

            attrib = reader.GetAttribute("oy");
            if (attrib != null)
                this.offsetY = LicenseHelper.StringToInt(attrib);
            else
                this.offsetY = 0;

            attrib = reader.GetAttribute("dox");
            if (attrib != null)
                this.shadowOffsetX = LicenseHelper.StringToInt(attrib);
            else
                this.shadowOffsetX = 1;

            attrib = reader.GetAttribute("doy");
            if (attrib != null)
                this.shadowOffsetY = LicenseHelper.StringToInt(attrib);
            else
                this.shadowOffsetY = 1;

            // Image state is cleared before the child elements are read, so a Skin without an
            // Image element ends with no background.
            this.bitmapBackground = null;
            this.urlSource = null;
            this.isrc = null;
            // An empty Skin element resets the Shadow and moves past the element. A non-empty Skin
            // that has no Shadow child leaves the current Shadow settings as they were.
            if (reader.IsEmptyElement)
            {
                this.children.ResetDefaults();
                reader.Read();
                return true;
            }
            reader.Read();
            // MoveToContent skips whitespace and comments. The first node that is not a start
            // element is taken as the Skin end tag; it is consumed and the loop ends, leaving the
            // reader after the Skin element.
            while (!reader.EOF)
            {
                reader.MoveToContent();
                if (reader.IsStartElement())
                {
                    switch (reader.Name)
                    {
                        case "Image":
                            // A URL image is loaded through LicenseHelper.FromUrl. A null or
                            // non-Bitmap result aborts the whole read with false; otherwise the
                            // Image element is skipped without reading its content.
                            urlSource = reader.GetAttribute("url");
                            if (urlSource != null)
                            {
                                this.bitmapBackground = LicenseHelper.FromUrl(urlSource) as Bitmap;
                                if (this.bitmapBackground == null)
                                {
                                    return false;
                                }
                                reader.Skip();
                            }
                            else
                            {
                                // An inline image needs text content, so an empty Image element
                                // fails. The first Read reaches the text, ReadString collects it,
                                // and the second Read moves past the end tag. isrc keeps the text
                                // so a later WriteXml writes it back without re-encoding.
                                if (reader.IsEmptyElement)
                                {
                                    return false;
                                }
                                reader.Read();
                                isrc = reader.ReadString();
                                reader.Read();
                                using (MemoryStream strm = new MemoryStream(Convert.FromBase64String(isrc)))
                                {
                                    this.bitmapBackground = System.Drawing.Image.FromStream(strm) as Bitmap;
                                }
                            }
                            break;
                        case "Shadow":
                            // Shadow.ReadXml consumes its own element, and its failure fails the
                            // whole Skin read.
                            if (this.children.ReadXml(reader))
                            {
                                //ok
                            }
                            else
                            {
                                return false;
                            }
                            break;
                        default:
                            // Unknown elements are skipped together with their content.
                            reader.Skip();
                            break;
                    }
                }
                else
                {
                    reader.Read();
                    break;
                }
            }
            return true;
        }
        #endregion

        #region /// Internal Methods...

        /// <summary>
        /// Sets locked to true. SetReadOnly can also clear it, and nothing else in this class
        /// changes the flag.
        /// </summary>
        public void MakeReadOnly()
        {
            SetReadOnly(true);
        }

        internal void SetReadOnly(bool readOnly)
        {
            locked = readOnly;
        }
        #endregion

    }
    #endregion

}
