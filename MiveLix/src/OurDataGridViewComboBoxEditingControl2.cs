/*
 * A combo box editing control for DataGridView cells that owner-draws its rows. Rows can show
 * several columns with a header band, images from an ImageList and custom selection colours.
 * ReflectValue reads each cell's value from a DataRowView column or a public property by name, and
 * GetDisplayText turns nulls into a chosen placeholder. On drop-down, AdjustDropDownWidth
 * auto-sizes the columns from every item and sets DropDownWidth, then waits until RefreshColumns
 * asks again. With headers on, OnMeasureItem makes the first row taller, OnDrawItem paints the
 * header inside it and WndProc enlarges the drop-down window by one row.
 */
using System; using System.Collections; using System.Collections.Generic; using System.Data; using System.Drawing; using System.Reflection; using System.Runtime.CompilerServices; using System.Runtime.InteropServices; using System.Windows.Forms; using Microsoft.VisualBasic; using System.Collections.Specialized; using System.ComponentModel;
namespace MiveLix
{
    /// <summary>
    /// Because IDataGridViewEditingControl is listed again here, the interface maps to the public
    /// members declared in this class, such as GetEditingControlFormattedValue, ahead of the base
    /// class's members.
    /// </summary>
    public class OurDataGridViewComboBoxEditingControl2 : DataGridViewComboBoxEditingControl, IDataGridViewEditingControl
    {

        #region  Private Fields
        private ImageList _imageList;
        /// <summary>
        /// Backing field for the _columns property, whose setter keeps CountChanged subscribed to
        /// whichever collection is stored here.
        /// </summary>
        private ColumnCollection __columns;
        private bool _showColumns;
        private bool _showColumnHeaders;
        private bool _showImageInText;
        /// <summary>
        /// Pixels that AdjustDropDownWidth adds to the drop-down width when the list has more than
        /// MinItemsForScrollBar items.
        /// </summary>
        private const int ScrollBarWidth = 36;
        private const int MinItemsForScrollBar = 4;
        private string _imageIndexMember = string.Empty;
        private Border3DStyle _columnHeaderBorderStyle = Border3DStyle.Flat;
        private Color _SelectionForeColor = SystemColors.HighlightText;
        private Color _SelectionBackColor = SystemColors.Highlight;
        /// <summary>
        /// Starts true so the first drop-down sizes the columns; AdjustDropDownWidth clears it and
        /// RefreshColumns sets it again.
        /// </summary>
        private bool _performResize = true;
        #endregion

        /// <summary>
        /// Copies the look and binding of an existing ComboBox and, if that box has a parent, takes
        /// its place in the parent's Controls. cbo is left detached, and the ref argument itself is
        /// not reassigned.
        /// </summary>
        public OurDataGridViewComboBoxEditingControl2(ref ComboBox cbo)
        {
            // The collection is created first because the _columns getter throws while the backing
            // field is null, and the setter hooks CountChanged.
            _columns = new ColumnCollection();
            TextUpdate += OurDataGridViewComboBoxEditingControl_TextUpdate;
            this.Anchor = cbo.Anchor;
            this.BackColor = cbo.BackColor;
            this.BackgroundImage = cbo.BackgroundImage;
            this.CausesValidation = cbo.CausesValidation;
            this.ContextMenuStrip = cbo.ContextMenuStrip;
            this.DataSource = cbo.DataSource;
            this.DisplayMember = cbo.DisplayMember;
            this.Dock = cbo.Dock;
            this.DropDownStyle = cbo.DropDownStyle;
            this.DropDownWidth = cbo.DropDownWidth;
            this.Enabled = cbo.Enabled;
            this.Font = cbo.Font;
            this.ForeColor = cbo.ForeColor;
            this.IntegralHeight = cbo.IntegralHeight;
            // Items are copied one by one, only when there is no DataSource: one was already
            // assigned above and gives the items itself, and with one set, adding items throws.
            if (cbo.DataSource == null)
                foreach (var item in cbo.Items)
                    this.Items.Add(item);
            this.MaxDropDownItems = cbo.MaxDropDownItems;
            this.MaxLength = cbo.MaxLength;
            this.Sorted = cbo.Sorted;
            this.Text = cbo.Text;
            this.TabStop = cbo.TabStop;
            this.ValueMember = cbo.ValueMember;
            this.Visible = cbo.Visible;
            this.Location = cbo.Location;
            this.Size = cbo.Size;
            this.TabIndex = cbo.TabIndex;
            // Owner drawing is forced whatever cbo used, since OnDrawItem paints every row.
            this.DrawMode = DrawMode.OwnerDrawFixed;
            var parent = cbo.Parent;
            if ((parent != null))
            {
                // cbo is removed before this control is added, so only one of the two sits in the
                // parent; the new control goes to the end of the parent's Controls.
                parent.Controls.Remove(cbo);
                parent.Controls.Add(this);
            }
        }

        /// <summary>
        /// Sets up only the column collection, the text-update hook and fixed owner drawing; all
        /// other properties keep their defaults.
        /// </summary>
        public OurDataGridViewComboBoxEditingControl2()
        {
            _columns = new ColumnCollection();
            TextUpdate += OurDataGridViewComboBoxEditingControl_TextUpdate;
            this.DrawMode = DrawMode.OwnerDrawFixed;
        }

        #region  Events
        /// <summary>
        /// Raised through _columns_CountChanged with the collection's own event arguments whenever
        /// Columns gains a column, loses one or is cleared.
        /// </summary>
        public event CountChangedEventHandler ColumnCountChanged;
        public delegate void CountChangedEventHandler(object sender, CountChangedEventArgs e);
        #endregion

        #region  Events Methods
        /// <summary>
        /// Describes a change to the column collection; Item holds the added or removed Column and
        /// stays null for Cleared.
        /// </summary>
        public class CountChangedEventArgs : EventArgs
        {
            public enum ChangeTypes
            {
                Increased,
                Decreased,
                Cleared,
            }

            private ChangeTypes _ChangeType;
            private object _Item;

            public ChangeTypes ChangeType
            {
                get
                {
                    return _ChangeType;
                }
                set
                {
                    _ChangeType = value;
                }
            }

            public object Item
            {
                get
                {
                    return _Item;
                }
                set
                {
                    _Item = value;
                }
            }

            public CountChangedEventArgs(ChangeTypes changetype) : this(changetype, null)
            {
            }

            public CountChangedEventArgs(ChangeTypes changetype, object item)
            {
                _ChangeType = changetype;
                _Item = item;
            }
        }

        #region  Column Class
        /// <summary>
        /// One drop-down column: ColumnMember names the value read from each item, Width is its
        /// pixel width, and Color fills its cells when the row is not selected.
        /// </summary>
        [Serializable]
        public class Column
        {
            #region  Fields
            private const string DefaultDisplayNullAs = "";
            private string _ColumnMember = "";
            private string _Header = "";
            private int _Width;
            private bool _AutoSize;
            private Color _Color = SystemColors.Window;
            private string _DisplayNullAs = "";
            #endregion

            #region  Properties
            public int Width
            {
                get
                {
                    return _Width;
                }
                set
                {
                    _Width = value;
                }
            }

            public string ColumnMember
            {
                get
                {
                    return _ColumnMember;
                }
                set
                {
                    _ColumnMember = value;
                }
            }

            public string Header
            {
                get
                {
                    return _Header;
                }
                set
                {
                    _Header = value;
                }
            }

            /// <summary>
            /// Only while this is true does Resize widen the column to fit measured text.
            /// </summary>
            public bool AutoSize
            {
                get
                {
                    return _AutoSize;
                }
                set
                {
                    _AutoSize = value;
                }
            }

            public Color Color
            {
                get
                {
                    return _Color;
                }
                set
                {
                    _Color = value;
                }
            }

            // The display text for null values
            public string DisplayNullAs
            {
                get
                {
                    return _DisplayNullAs;
                }
                set
                {
                    _DisplayNullAs = value;
                }
            }
            #endregion

            #region  Constructors
            public Column()
            {
            }

            // Column Only
            public Column(string columnMember) : this(columnMember, string.Empty)
            {
            }

            // Column- Header
            public Column(string columnMember, string header)
            {
                ColumnMember = columnMember;
                Header = header;
                // Only this constructor turns AutoSize on; Width starts at zero, so the first
                // Resize sets it from measured text.
                AutoSize = true;
            }
            // Column - Width
            public Column(string columnMember, int width) : this(columnMember, columnMember, width)
            {
            }
            // Column - Header - Width
            public Column(string columnMember, string header, int width)
            {
                // AutoSize is left false here, so Resize keeps the width given. The two-argument
                // width overload reaches this constructor with the member name as header.
                _Width = width;
                _ColumnMember = columnMember;
                _Header = header;
            }
            #endregion

            #region  Private Methods
            /// <summary>
            /// Widens the column and never narrows it. It fits the text plus 5 pixels and, when the
            /// control shows headers, the header plus 10 pixels. For text measuring 42.3 pixels and
            /// a width of 40, 47.3 rounds to 47 and becomes the new width. The Graphics comes from
            /// control.Handle, so reading it creates the window handle if it does not exist yet.
            /// </summary>
            public virtual void Resize(string text, OurDataGridViewComboBoxEditingControl2 control)
            {
                if (_AutoSize)
                {
                    int pixelBuffer = 5;
                    TextRenderer.MeasureText(text, control.Font);
                    using Graphics g = Graphics.FromHwnd(control.Handle);
                    SizeF s = g.MeasureString(text, control.Font);


                    // Convert.ToInt32 rounds to the nearest integer, with halves going to the even
                    // one.
                    int width = Convert.ToInt32(s.Width + pixelBuffer);
                    if (width > _Width)
                        _Width = width;
                    if (control.ShowColumnHeader)
                    {
                        pixelBuffer = 10;
                        s = g.MeasureString(Header, control.Font);
                        width = Convert.ToInt32(s.Width + pixelBuffer);
                        if (width > _Width)
                            _Width = width;
                    }
                }
            }
            #endregion
        }
        #endregion

        #region  ColumnCollection
        /// <summary>
        /// Typed list of Column objects. The CollectionBase completion hooks raise CountChanged
        /// after each insert, removal or clear, and the control forwards it as ColumnCountChanged.
        /// </summary>
        public class ColumnCollection : CollectionBase
        {
            public event CountChangedEventHandler CountChanged;

            #region  Events
            /// <summary>
            /// A stored null throws ArgumentNullException on read, so a read gives a Column or
            /// throws.
            /// </summary>
            public Column this[int index]
            {
                get
                {
                    var c = (Column)List[index];
                    ArgumentNullException.ThrowIfNull(c);
                    return c;
                }
                set
                {
                    List[index] = value;
                }
            }
            #endregion

            #region  CollectionBase Inherited Events
            public int Add(Column item)
            {
                return List.Add(item);
            }

            public void Remove(Column item)
            {
                List.Remove(item);
            }

            public void Insert(int index, Column item)
            {
                List.Insert(index, item);
            }

            public bool Contains(Column item)
            {
                if ((List.IndexOf(item) > -1))
                    return true;
                return false;
            }

            public int IndexOf(Column item)
            {
                return List.IndexOf(item);
            }

            protected override void OnClearComplete()
            {
                base.OnClearComplete();
                if ((CountChanged != null))
                    CountChanged(this, new CountChangedEventArgs(CountChangedEventArgs.ChangeTypes.Cleared));
            }

            /// <summary>
            /// Add and Insert both end here, so each of them raises Increased with the new Column
            /// as Item.
            /// </summary>
            protected override void OnInsertComplete(int index, object value)
            {
                base.OnInsertComplete(index, value);
                if ((CountChanged != null))
                    CountChanged(this, new CountChangedEventArgs(CountChangedEventArgs.ChangeTypes.Increased, value));
            }

            protected override void OnRemoveComplete(int index, object value)
            {
                base.OnRemoveComplete(index, value);
                if ((CountChanged != null))
                    CountChanged(this, new CountChangedEventArgs(CountChangedEventArgs.ChangeTypes.Decreased, value));
            }
            #endregion
        }
        /// <summary>
        /// Synchronized accessors lock on this control instance. The setter moves the CountChanged
        /// handler from the old collection to the new one, so only the stored collection reports to
        /// ColumnCountChanged. The getter throws while none is stored.
        /// </summary>
        private ColumnCollection _columns
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            get
            {
                ArgumentNullException.ThrowIfNull(__columns);
                return __columns;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                if ((__columns != null))
                    __columns.CountChanged -= _columns_CountChanged;
                __columns = value;
                if ((__columns != null))
                    __columns.CountChanged += _columns_CountChanged;
            }
        }
        #endregion

        #endregion

        #region  Properties
        /// <summary>
        /// OnDropDown checks this flag, and AdjustDropDownWidth clears it after sizing the list.
        /// </summary>
        protected bool PerformResize
        {
            get
            {
                return _performResize;
            }
            set
            {
                _performResize = value;
            }
        }

        /// <summary>
        /// Makes the next drop-down recompute column widths and DropDownWidth; call it after items
        /// or columns change.
        /// </summary>
        public void RefreshColumns()
        {
            PerformResize = true;
        }

        [DescriptionAttribute("Determines whether or not to show the image in the textbox when in DropDownList mode.")
        ]
        public bool ShowImageInText
        {
            get
            {
                return _showImageInText;
            }
            set
            {
                _showImageInText = value;
            }
        }

        [DescriptionAttribute("The image list to get images from for the list items.")
        ]
        public ImageList ImageList
        {
            get
            {
                return _imageList;
            }
            set
            {
                _imageList = value;
            }
        }

        /// <summary>
        /// Names the property or DataRowView column whose value, converted to an int, picks each
        /// row's image.
        /// </summary>
        [DescriptionAttribute("Indicates the property to use the index for the ImageList when getting item images.")
        ]
        public string ImageIndexMember
        {
            get
            {
                return _imageIndexMember;
            }
            set
            {
                _imageIndexMember = value;
            }
        }

        /// <summary>
        /// Read-only: only the private _columns setter can replace the collection, and the designer
        /// serializes its contents.
        /// </summary>
        [DescriptionAttribute("The column information for the list."), DesignerSerializationVisibility(DesignerSerializationVisibility.Content)
        ]
        public ColumnCollection Columns
        {
            get
            {
                return _columns;
            }
        }

        [DescriptionAttribute("Determines whether or not to show the columns from the columns collection.")
        ]
        public bool ShowColumns
        {
            get
            {
                return _showColumns;
            }
            set
            {
                _showColumns = value;
            }
        }
        // Property-  Added ColumnHeader to inherited 

        [DescriptionAttribute("Determines whether or not to show the column header.")
        ]
        public bool ShowColumnHeader
        {
            get
            {
                return _showColumnHeaders;
            }
            // The header needs a taller first row. OwnerDrawVariable makes the control call
            // OnMeasureItem for each item, and IntegralHeight is turned off. Turning headers off
            // returns to fixed row heights.
            set
            {
                _showColumnHeaders = value;
                base.IntegralHeight = !_showColumnHeaders;
                if (_showColumnHeaders)
                    base.DrawMode = DrawMode.OwnerDrawVariable;
                else
                    base.DrawMode = DrawMode.OwnerDrawFixed;
            }
        }
        // property - Added for setting the border style of the column header. Defaults to the flat style

        [DescriptionAttribute("Gets or sets the border style for column header.")]
        public Border3DStyle ColumnHeaderBorderStyle
        {
            get
            {
                return _columnHeaderBorderStyle;
            }
            set
            {
                _columnHeaderBorderStyle = value;
            }
        }
        // Properties- Alter the colors of the selected Item. 

        [DescriptionAttribute("Sets or Gets the color of the selected item's text.")]
        public Color SelectionForeColor
        {
            get
            {
                return _SelectionForeColor;
            }
            set
            {
                _SelectionForeColor = value;
            }
        }

        [DescriptionAttribute("Sets or Gets the color of the selected item's background.")]
        public Color SelectionBackColor
        {
            get
            {
                return _SelectionBackColor;
            }
            set
            {
                _SelectionBackColor = value;
            }
        }
        #endregion

        #region  Overrides
        /// <summary>
        /// Paints one drop-down row or the edit portion. Any image goes at the left. In the list,
        /// with ShowColumns and columns present, each column's cell is filled and its text drawn
        /// side by side, with a header band in the taller first row. Otherwise the DisplayMember
        /// text is drawn, or the control's Text when there is no item index. An error while drawing
        /// text falls back to drawing Text.
        /// </summary>
        protected override void OnDrawItem(DrawItemEventArgs ea)
        {

            bool MultiLineItems = false;
            int itemTop;

            ea.DrawBackground();
            ea.DrawFocusRectangle();
            using var fore = new SolidBrush(ea.ForeColor);
            int extraImageWidth = 0;
            // Only the first row grows taller than ItemHeight while headers are on (see
            // OnMeasureItem), so this flag marks the row that carries the header band, and that
            // row's text starts one FontHeight lower.
            if (ea.Bounds.Height > ItemHeight)
                MultiLineItems = true;
            itemTop = ea.Bounds.Y;
            if ((MultiLineItems) & (_showColumnHeaders))
                itemTop = ea.Bounds.Top + FontHeight;

            try
            {
                if ((ImageList != null) && (ea.Index != -1))
                {
                    Size imageListImageSize = ImageList.ImageSize;
                    // Since & binds tighter than |, the image is drawn for every drop-down row,
                    // and for the edit portion only when ShowImageInText is set.
                    if ((ea.State & DrawItemState.ComboBoxEdit) == DrawItemState.ComboBoxEdit & _showImageInText | !((ea.State & DrawItemState.ComboBoxEdit) == DrawItemState.ComboBoxEdit))
                    {
                        // A value that Convert.ToInt32 cannot turn into an int throws, and the
                        // catch below rethrows it out of the method.
                        int imageIndex = Convert.ToInt32(ReflectValue(Items[ea.Index], ImageIndexMember));
                        ImageList.Draw(ea.Graphics, ea.Bounds.Left, itemTop, imageIndex);

                        // Later text and dividers are shifted right by this width so they clear
                        // the image.
                        extraImageWidth = imageListImageSize.Width;
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }

            try
            {
                if ((ea.Index != -1))
                {
                    // Columns are laid out only in the drop-down list; the edit portion takes the
                    // else branch and shows the DisplayMember text.
                    if ((ShowColumns) && (Columns.Count > 0) && (!((ea.State & DrawItemState.ComboBoxEdit) == DrawItemState.ComboBoxEdit)))
                    {
                        int iLoop = 0;
                        int prevColWidth = 0;
                        // Trace with Bounds.X 0, no image and widths 50 and 80: the first cell
                        // starts at 0 and is 50 wide. prevColWidth then becomes 50, so the second
                        // cell starts at 50 and gets a divider there. Being last, it stretches to
                        // Bounds.Width.
                        foreach (Column c in Columns)
                        {
                            iLoop = iLoop + 1;
                            if (iLoop == 1)
                                prevColWidth = ea.Bounds.X;
                            // colRight is the column's right edge (Bounds.X plus its width), and it
                            // is used as a rectangle width below.
                            int colRight = ea.Bounds.X + c.Width;

                            // Header geometry: the first header also spans the image width, and
                            // the last header runs to Bounds.Width so the band reaches the row's
                            // right side.
                            if ((MultiLineItems) & (_showColumnHeaders))
                            {
                                int headerWidth = colRight;
                                if (iLoop == Columns.Count & extraImageWidth == 0)
                                {
                                    headerWidth = ea.Bounds.Width;
                                }

                                int headerLeft = ea.Bounds.X + prevColWidth;

                                if (iLoop > 1)
                                {
                                    headerLeft = headerLeft + extraImageWidth;
                                    if (iLoop == Columns.Count)
                                    {
                                        headerWidth = ea.Bounds.Width;
                                    }
                                }
                                else
                                {
                                    headerWidth = headerWidth + extraImageWidth;
                                }

                                var Area = new RectangleF(headerLeft, ea.Bounds.Top, headerWidth, FontHeight);
                                ea.Graphics.FillRectangle(SystemBrushes.Control, Area);
                                ControlPaint.DrawBorder3D(ea.Graphics, Convert.ToInt32(Area.X), Convert.ToInt32(Area.Y), Convert.ToInt32(Area.Width), Convert.ToInt32(Area.Height), _columnHeaderBorderStyle);
                                string strHead = c.Header;
                                // A column with no header caption shows its ColumnMember instead.
                                if ((strHead.Length == 0))
                                    strHead = c.ColumnMember;
                                ArgumentNullException.ThrowIfNull(ea.Font);
                                using (var bold = new Font(ea.Font, FontStyle.Bold))
                                    ea.Graphics.DrawString(strHead, bold, Brushes.Black, Area);
                            }

                            {
                                string itemText;
                                const int dif2 = 2;
                                RectangleF rect;
                                // Null or DBNull values show the column's DisplayNullAs text.
                                itemText = GetDisplayText(c.DisplayNullAs, Items[ea.Index], c.ColumnMember);
                                // The text rectangle is FontHeight plus 2 tall and starts at
                                // itemTop, so in the header row it sits below the band.
                                rect = new RectangleF(ea.Bounds.X + prevColWidth + extraImageWidth, itemTop, colRight, FontHeight + dif2);
                                if ((iLoop == Columns.Count))
                                    rect.Width = ea.Bounds.Width;
                                // Selected rows use SelectionBackColor and SelectionForeColor
                                // across the whole cell; other rows use the column's Color and the
                                // item's fore colour.
                                if ((ea.State & DrawItemState.Selected) == DrawItemState.Selected)
                                {
                                    using (var back = new SolidBrush(SelectionBackColor))
                                        ea.Graphics.FillRectangle(back, rect);
                                    ArgumentNullException.ThrowIfNull(ea.Font);
                                    using (var selectedFore = new SolidBrush(SelectionForeColor))
                                        ea.Graphics.DrawString(itemText, ea.Font, selectedFore, rect);
                                }
                                else
                                {
                                    using (var back = new SolidBrush(c.Color))
                                        ea.Graphics.FillRectangle(back, rect);
                                    ArgumentNullException.ThrowIfNull(ea.Font);
                                    ea.Graphics.DrawString(itemText, ea.Font, fore, rect);
                                }
                            }
                            if ((iLoop > 1))
                            {
                                int headerHeight = 0;
                                // In the header row the divider starts below the band, FontHeight
                                // plus 1 down, with one more pixel when the border style lacks the
                                // Adjust flag. FontHeight 13 gives 14, or 15 without Adjust.
                                if ((MultiLineItems) && (_showColumnHeaders))
                                {
                                    headerHeight = FontHeight + 1;
                                    if (!(((int)_columnHeaderBorderStyle & (int)Border3DStyle.Adjust) == (int)Border3DStyle.Adjust))
                                        headerHeight = headerHeight + 1;
                                }
                                // A grey divider is drawn at the left edge of every column after
                                // the first, from below the header band to the foot of the text.
                                ea.Graphics.DrawLine(Pens.LightGray, prevColWidth + extraImageWidth, ea.Bounds.Top + headerHeight, prevColWidth + extraImageWidth, itemTop + FontHeight);
                            }
                            // The running total of widths gives the next column's left offset.
                            prevColWidth = prevColWidth + c.Width;
                        }
                    }
                    else
                    {
                        // Single-text rows use DisplayMember and show NULL for null or DBNull
                        // values.
                        string txt = GetDisplayText("NULL", Items[ea.Index], DisplayMember);
                        ArgumentNullException.ThrowIfNull(ea.Font);
                        ea.Graphics.DrawString(txt, ea.Font, fore, ea.Bounds.Left + extraImageWidth, ea.Bounds.Top);
                    }
                }
                else
                {
                    ArgumentNullException.ThrowIfNull(ea.Font);
                    // Index -1 means there is no item, as happens for the edit portion when
                    // nothing is selected, so the current Text is drawn.
                    ea.Graphics.DrawString(Text, ea.Font, fore, ea.Bounds.Left, ea.Bounds.Top);
                }

            }
            catch (Exception)
            {
                // Any exception from the text drawing above ends here, and the control's Text is
                // drawn at the row's top left instead.
                ArgumentNullException.ThrowIfNull(ea.Font);
                ea.Graphics.DrawString(Text, ea.Font, fore, ea.Bounds.Left, ea.Bounds.Top);
            }
            // The base call comes after painting, so DrawItem handlers run last and can draw over
            // this output.
            base.OnDrawItem(ea);
        }

        /// <summary>
        /// Only item 0 gains one FontHeight, to hold the header band that OnDrawItem paints. The
        /// control calls this for each item only in OwnerDrawVariable mode, which ShowColumnHeader
        /// sets.
        /// </summary>
        protected override void OnMeasureItem(MeasureItemEventArgs e)
        {
            if ((e.Index == 0) & (_showColumnHeaders))
            {
                e.ItemHeight = e.ItemHeight + FontHeight;
            }
            base.OnMeasureItem(e);
        }

        /// <summary>
        /// Widths are recomputed on the first drop-down after creation or after RefreshColumns, not
        /// on every drop-down.
        /// </summary>
        protected override void OnDropDown(EventArgs e)
        {
            base.OnDropDown(e);
            if (PerformResize)
                AdjustDropDownWidth();
        }
        #endregion

        /// <summary>
        /// Sizes each column from every item, then sets DropDownWidth to the sum of the widths,
        /// adding ScrollBarWidth when there are more than MinItemsForScrollBar items. Columns 50
        /// and 80 wide with ten items give 130 + 36 = 166. With no columns, or widths that sum to
        /// zero, DropDownWidth is left as it was. After sizing, PerformResize is cleared.
        /// </summary>
        protected void AdjustDropDownWidth()
        {
            if ((Items == null))
                return;
            IList list;
            // If the Items object exposes IListSource, it is unwrapped to its list; otherwise the
            // item collection is walked directly.
            if ((Items.GetType().GetInterface("IListSource") != null))
            {
                list = ((IListSource)Items).GetList();
            }
            else
            {
                list = Items;
            }
            AutosizeColumns(list);
            int totalWidth = 0;
            foreach (Column c in _columns)
                totalWidth = totalWidth + c.Width;

            if (totalWidth > 0)
            {
                if ((Items.Count > MinItemsForScrollBar))
                    totalWidth = totalWidth + ScrollBarWidth;
                DropDownWidth = totalWidth;
            }
            PerformResize = false;
        }

        /// <summary>
        /// For each item and column, passes the string form of each non-null value to
        /// Column.Resize, and columns with AutoSize off ignore it. The work grows with items times
        /// columns, and each Resize call creates a Graphics.
        /// </summary>
        private void AutosizeColumns(IList list)
        {
            if ((Columns.Count > 0))
            {
                foreach (var obj in list)
                {
                    foreach (Column c in Columns)
                    {
                        object value = ReflectValue(obj, c.ColumnMember);
                        if ((value != null))
                        {
                            string strValue = value.ToString();
                            if (!ReferenceEquals(strValue, null))
                                c.Resize(strValue, this);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the member's value as text, or displayNullAs when the value is null or DBNull.
        /// With an empty member, ReflectValue finds no property and the item's own ToString is
        /// used.
        /// </summary>
        private string GetDisplayText(string displayNullAs, object item, string member)
        {
            object obj = ReflectValue(item, member);
            if ((obj == null | Information.IsDBNull(obj)))
                return displayNullAs;
            return obj.ToString() ?? displayNullAs;
        }

        /// <summary>
        /// Reads a named member from an item. For a DataRowView whose table has that column, the
        /// result is DBNull or the value as a string. Otherwise the public property of that name is
        /// read, and an item with no such property yields its ToString. Any exception returns the
        /// item's ToString, or null for a null item, whose GetType call throws.
        /// </summary>
        private object ReflectValue(object item, string member)
        {
            try
            {
                if (item is DataRowView drv)
                {
                    if (drv.DataView.Table != null && drv.DataView.Table.Columns.Contains(member))
                    {
                        if (Information.IsDBNull(drv[member]))
                        {
                            return DBNull.Value;
                        }

                        return Convert.ToString(drv[member]);
                    }
                }

                var pi = item.GetType().GetProperty(member);
                if (pi == null)
                    return item.ToString();
                return pi.GetValue(item, null);
            }
            catch (Exception)
            {
                if (object.ReferenceEquals(item, null))
                    return null;
                return item.ToString();
            }
        }

        /// <summary>
        /// Runs after the base handles the message. For the message the code names
        /// reflectedCommand, it resizes the drop-down window to fit the header row, but only when
        /// headers are shown, the high word of WParam is 7 and the list has items.
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            base.WndProc(ref m);

            const int reflectedCommand = 0x2111;

            if (m.Msg == reflectedCommand)
            {
                if (ShowColumnHeader)
                {

                    int hi = m.WParam.ToInt32() >> 16;
                    if (hi == 7 && Items.Count > 0)
                    {

                        // The drop-down window handle is read through reflection from ComboBox's
                        // private dropDownHandle field; if that field is not found, ThrowIfNull
                        // throws.
                        FieldInfo fi = typeof(ComboBox).GetField("dropDownHandle", BindingFlags.NonPublic | BindingFlags.Instance);

                        ArgumentNullException.ThrowIfNull(fi);
                        IntPtr handle = (IntPtr)fi.GetValue(this);
                        int len = Items.Count;
                        if (len > MaxDropDownItems)
                        {
                            len = MaxDropDownItems;
                        }
                        // One extra row makes room for the header band. With ItemHeight 15, 20
                        // items and MaxDropDownItems 8, len is 8 and the height is 15 × 8 + 15 =
                        // 135.
                        int height = (ItemHeight * len) + ItemHeight;
                        // Resizes that window to DropDownWidth by the computed height.
                        SetWindowPos(handle, IntPtr.Zero, 0, 0, DropDownWidth, height, 0x0002 | 0x0004);

                    }
                }
            }
        }

        /// <summary>
        /// Win32 SetWindowPos from user32.dll; in this class only WndProc calls it.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "SetWindowPos", ExactSpelling = true, CharSet = CharSet.Auto)]
        public static extern bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int x, int y, int cx, int cy, int flags);


        // Forwards the column collection's count changes to this control's own event
        private void _columns_CountChanged(object sender, CountChangedEventArgs e)
        {
            this.OnColumnCountChanged(e);
        }

        /// <summary>
        /// Raises ColumnCountChanged only when a handler is attached.
        /// </summary>
        protected void OnColumnCountChanged(CountChangedEventArgs e)
        {
            if ((this.ColumnCountChanged != null))
                this.ColumnCountChanged(this, e);
        }

        /// <summary>
        /// Runs on each text edit by the user. It sets EditingControlValueChanged and, while the
        /// control is hosted in a grid, marks the current cell dirty so the grid will commit the
        /// new value.
        /// </summary>
        private void OurDataGridViewComboBoxEditingControl_TextUpdate(object sender, EventArgs e)
        {
            EditingControlValueChanged = true;
            if (EditingControlDataGridView is not null)
            {
                EditingControlDataGridView.NotifyCurrentCellDirty(true);
            }
        }
        // Methods- Added to make the grid aware of ComboBox changes.
        public object GetEditingControlFormattedValue(DataGridViewDataErrorContexts context)
        {
            // Outside DropDownList the typed Text is returned unchanged. In DropDownList, items
            // are compared by display text, ignoring case: those from DataManager.List, or from
            // Items when there is no DataManager. An exact match wins at once; failing that, the
            // first item starting with Text; failing that, Text itself.
            string s_text = Text;
            object result = s_text;
            if ((this.DropDownStyle == ComboBoxStyle.DropDownList))
            {
                if ((this.DataManager != null))
                {
                    // Trace with Text "ap" and items Apple, apricot, Ap: Apple is the first prefix
                    // match and is kept, then Ap equals ap ignoring case, so Ap is returned. An
                    // empty Text is a prefix of every item, so the first item wins unless some
                    // item's text is empty.
                    bool match = false;
                    foreach (var item in DataManager.List)
                    {
                        string s_item = GetDisplayText("", item, DisplayMember);
                        if (s_item.StartsWith(s_text, StringComparison.CurrentCultureIgnoreCase))
                        {
                            if (s_item.Equals(s_text, StringComparison.CurrentCultureIgnoreCase))
                            {
                                result = s_item;
                                break;
                            }
                            if (match == false)
                            {
                                match = true;
                                result = s_item;
                            }
                        }
                    }
                }
                else
                {
                    if ((Items.Count > 0))
                    {
                        // Same matching as the DataManager branch, over the control's own Items;
                        // with no items, Text is returned.
                        bool match = false;
                        foreach (var item in Items)
                        {
                            string s_item = GetDisplayText("", item, DisplayMember);
                            if (s_item.StartsWith(s_text, StringComparison.CurrentCultureIgnoreCase))
                            {
                                if (s_item.Equals(s_text, StringComparison.CurrentCultureIgnoreCase))
                                {
                                    result = s_item;
                                    break;
                                }
                                if (match == false)
                                {
                                    match = true;
                                    result = s_item;
                                }
                            }
                        }
                    }
                }
            }
            return result;
        }

        public override bool EditingControlWantsInputKey(Keys keyData, bool dataGridViewWantsInputKey)
        {
            if ((DropDownStyle != ComboBoxStyle.DropDownList))
            {
                // Only an edit box has a caret, so a list-style control leaves every key to the
                // base class. Each key returns true, and is kept by the control, only while it can
                // still move or edit within the text; otherwise the choice is passed to the base
                // class.
                switch (keyData & Keys.KeyCode)
                {
                    // Up is left to the base class to decide.
                    case Keys.Up:
                        break;
                    case Keys.PageUp:
                    case Keys.PageDown:
                        // PageUp and PageDown are kept only after the text has been edited.
                        if (EditingControlValueChanged)
                            return true;
                        break;
                    case Keys.End:
                    case Keys.Home:
                        // Home and End are kept unless the whole text is already selected.
                        if (base.SelectionLength != base.Text.Length)
                            return true;
                        break;
                    case Keys.Left:
                        // Left is kept while there is a selection or the caret is not at the start
                        // of the text in left-to-right layout, or not at its end in right-to-left
                        // layout.
                        if (RightToLeft == RightToLeft.No & (base.SelectionLength != 0 | base.SelectionStart != 0) || RightToLeft == RightToLeft.Yes & (base.SelectionLength != 0 | base.SelectionStart != base.Text.Length))
                            return true;
                        break;
                    case Keys.Right:
                        // Right mirrors Left: kept while there is a selection or the caret can
                        // still move toward the reading end of the text.
                        if (RightToLeft == RightToLeft.No & (base.SelectionLength != 0 | base.SelectionStart != base.Text.Length) || RightToLeft == RightToLeft.Yes & (base.SelectionLength != 0 | base.SelectionStart != 0))
                            return true;
                        break;
                    case Keys.Delete:
                        // Delete is kept while there is a selection or a character after the
                        // caret.
                        if (base.SelectionLength > 0 | base.SelectionStart < base.Text.Length)
                            return true;
                        break;
                }
            }
            // Keys not kept above, and every key in DropDownList style, are decided by
            // DataGridViewComboBoxEditingControl.
            return base.EditingControlWantsInputKey(keyData, dataGridViewWantsInputKey);
        }
    }
}
