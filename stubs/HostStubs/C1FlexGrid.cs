// Stand-in for the grid control library the add-in's window uses (namespace C1.Win.C1FlexGrid): a
// plain owner-drawn grid with tree nodes, check boxes, images and named styles. Row 0 is the fixed
// header row, column 0 the fixed column. Only the members MainForm calls are here.
// The designer resources set two strings of this stand-in's own format:
//   ColumnInfo: columns from column 0 on, separated by ';', each "Name|Caption|Width|DataType|Visible|AllowEditing"
//               (DataType Boolean, String, Int32, DateTime or empty; True/False; empty fields keep the default).
//   StyleInfo:  custom styles separated by ';', each "Name|BackColor|ForeColor" (colours as
//               ColorTranslator.FromHtml reads them; empty takes the colour of the Normal style).
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;

namespace C1.Win.C1FlexGrid
{
    public enum SelectionModeEnum
    {
        Row, ListBox
    }

    public enum HighLightEnum
    {
        Always, WithFocus
    }

    public enum FocusRectEnum
    {
        Light, None
    }

    public enum CheckEnum
    {
        None, Checked, Unchecked
    }

    public enum ImageAlignEnum
    {
        LeftCenter, CenterCenter, RightCenter
    }

    public enum BorderDirEnum
    {
        Both, Horizontal, Vertical
    }

    public enum GlyphEnum
    {
        Ascending, Descending
    }

    [Flags]
    public enum SortFlags
    {
        Ascending = 1, Descending = 2
    }

    public delegate void RowColEventHandler(object sender, RowColEventArgs e);
    public delegate void SortColEventHandler(object sender, SortColEventArgs e);
    public delegate void BeforeMouseDownEventHandler(object sender, BeforeMouseDownEventArgs e);

    public class RowColEventArgs : EventArgs
    {
        public RowColEventArgs(int row, int col)
        {
            this.Row = row;
            this.Col = col;
        }

        public int Row { get; }
        public int Col { get; }
    }

    public class SortColEventArgs : EventArgs
    {
        public SortColEventArgs(int col, SortFlags order)
        {
            this.Col = col;
            this.Order = order;
        }

        public int Col { get; }
        public SortFlags Order { get; }
    }

    public class BeforeMouseDownEventArgs : RowColEventArgs
    {
        public BeforeMouseDownEventArgs(MouseButtons button, int row = -1, int col = -1) : base(row, col)
        {
            this.Button = button;
        }

        public MouseButtons Button { get; }
    }

    public class HitTestInfo
    {
        public HitTestInfo(int row, int column)
        {
            this.Row = row;
            this.Column = column;
        }

        /// <summary>Row and column under the point; -1 where there is none.</summary>
        public int Row { get; }
        public int Column { get; }
    }

    public class C1FlexGrid : Control, ISupportInitialize
    {
        private const int TREE_INDENT = 16;

        private Row m_SelRow;
        private Column m_SortCol;
        private SortFlags m_SortOrder = SortFlags.Ascending;
        private int m_ScrollY;
        private bool m_InInit;

        public event RowColEventHandler CellChanged;
        public event SortColEventHandler BeforeSort;
        public event SortColEventHandler AfterSort;
        public event BeforeMouseDownEventHandler BeforeDoubleClick;

        public C1FlexGrid()
        {
            this.SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer
                          | ControlStyles.ResizeRedraw | ControlStyles.Selectable, true);
            this.Rows = new RowCollection(this);
            this.Cols = new ColumnCollection(this);
            this.Styles = new CellStyleCollection(this);
            this.Tree = new GridTree();
            this.Glyphs = new GridGlyphs();
            // The grid starts with only the header row and no columns, whereas the library's grid
            // starts with 50 rows and 10 columns, so callers here must set ColumnInfo and
            // Rows.Count themselves.
            this.Rows.Count = 1;
        }

        public bool ExtendLastCol { get; set; }
        public HighLightEnum HighLight { get; set; }
        public FocusRectEnum FocusRect { get; set; }
        public SelectionModeEnum SelectionMode { get; set; }

        public RowCollection Rows { get; }
        public ColumnCollection Cols { get; }
        public CellStyleCollection Styles { get; }
        public GridTree Tree { get; }
        public GridGlyphs Glyphs { get; }

        public int RowSel
        {
            get { return this.m_SelRow == null ? -1 : this.m_SelRow.Index; }
            set { this.SelectRow(value >= 0 && value < this.Rows.Count ? this.Rows[value] : null, false); }
        }

        public object this[int row, int col]
        {
            get { return this.Rows[row][col]; }
            set { this.Rows[row][col] = value; }
        }

        public object this[int row, string colName]
        {
            get { return this.Rows[row][colName]; }
            set { this.Rows[row][colName] = value; }
        }

        public string ColumnInfo
        {
            get
            {
                return string.Join(";", this.Cols.m_List.Select(c => string.Join("|", c.Name, c.Caption, c.Width < 0 ? "" : c.Width.ToString(CultureInfo.InvariantCulture),
                    c.DataType == null ? "" : c.DataType.Name, c.Visible, c.AllowEditing)));
            }
            set
            {
                List<Column> lCols = new List<Column>();
                foreach (string lEntry in value.Split(';'))
                {
                    string[] lParts = (lEntry + "|||||").Split('|');
                    Column lCol = new Column(this);
                    lCol.Name = lParts[0];
                    lCol.Caption = lParts[1];
                    lCol.Width = lParts[2] == "" ? -1 : int.Parse(lParts[2], CultureInfo.InvariantCulture);
                    lCol.DataType = lParts[3] == "" ? null : Type.GetType("System." + lParts[3], true);
                    lCol.Visible = lParts[4] != "False";
                    lCol.AllowEditing = lParts[5] != "False";
                    lCols.Add(lCol);
                }
                this.Cols.Replace(lCols);
            }
        }

        public string StyleInfo
        {
            get
            {
                return string.Join(";", this.Styles.m_List.Skip(3).Select(s => s.Name
                    + "|" + (s.m_BackColor.HasValue ? ColorTranslator.ToHtml(s.m_BackColor.Value) : "")
                    + "|" + (s.m_ForeColor.HasValue ? ColorTranslator.ToHtml(s.m_ForeColor.Value) : "")));
            }
            set
            {
                foreach (string lEntry in value.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    string[] lParts = (lEntry + "||").Split('|');
                    CellStyle lStyle = this.Styles.Add(lParts[0], null);
                    lStyle.m_BackColor = lParts[1] == "" ? (Color?)null : ColorTranslator.FromHtml(lParts[1]);
                    lStyle.m_ForeColor = lParts[2] == "" ? (Color?)null : ColorTranslator.FromHtml(lParts[2]);
                }
            }
        }

        public void BeginInit()
        {
            this.m_InInit = true;
        }

        public void EndInit()
        {
            this.m_InInit = false;
            this.Invalidate();
        }

        public void SetCellImage(int row, int col, Image image)
        {
            this.Rows[row].GetCell(this.Cols[col], true).m_Image = image;
            this.Invalidate();
        }

        public Image GetCellImage(int row, int col)
        {
            Cell lCell = this.Rows[row].GetCell(this.Cols[col], false);
            return lCell == null ? null : lCell.m_Image;
        }

        /// <summary>
        /// Only columns whose DataType is Boolean give a check state here, read from the cell
        /// value; the library's grid can also give check boxes to single cells of other columns.
        /// </summary>
        public CheckEnum GetCellCheck(int row, int col)
        {
            if (this.Cols[col].DataType != typeof(bool))
            {
                return CheckEnum.None;
            }
            return true.Equals(this.Rows[row][col]) ? CheckEnum.Checked : CheckEnum.Unchecked;
        }

        public CellRange GetCellRange(int row, int col)
        {
            return new CellRange(this.Rows[row].GetCell(this.Cols[col], true), this);
        }

        public HitTestInfo HitTest(Point pt)
        {
            int lCol = -1;
            foreach (Column lColumn in this.LayoutColumns())
            {
                if (pt.X >= lColumn.m_Left && pt.X < lColumn.m_Right)
                {
                    lCol = lColumn.Index;
                }
            }
            return new HitTestInfo(this.RowAt(pt.Y), lCol);
        }

        /// <summary>Fits every row whose height is not 0 to its content; hidden rows stay hidden.</summary>
        public void AutoSizeRows()
        {
            // Row heights come only from the line height of the cell's font plus 4, the 17-pixel
            // check box and images plus 2; cell text is not measured, so long or multi-line text
            // does not make a row taller as the library's AutoSizeRows does.
            foreach (Row lRow in this.Rows)
            {
                int lHeight = 0;
                foreach (Column lCol in this.Cols.m_List.Where(c => c.Visible && lRow.Height != 0))
                {
                    CellStyle lBase;
                    Cell lCell = lRow.GetCell(lCol, false);
                    Image lImage = lRow.Node != null && lCol.Index == this.Tree.Column ? lRow.Node.Image : null;
                    lHeight = Math.Max(lHeight, Pick(this.StylesOf(lRow, lCol, false, out lBase), s => s.m_Font, lBase.Font).Height + 4);
                    lHeight = Math.Max(lHeight, lCol.DataType == typeof(bool) ? 17 : 0);
                    lHeight = Math.Max(lHeight, Math.Max(lImage == null ? 0 : lImage.Height, lCell == null || lCell.m_Image == null ? 0 : lCell.m_Image.Height) + 2);
                }
                if (lHeight > 0)
                {
                    lRow.Height = lHeight;
                }
            }
        }

        internal void RaiseCellChanged(int row, int col)
        {
            this.Invalidate();
            this.CellChanged?.Invoke(this, new RowColEventArgs(row, col));
        }

        internal void SelectRow(Row row, bool toggle)
        {
            if (!toggle)
            {
                foreach (Row lRow in this.Rows)
                {
                    lRow.m_Selected = false;
                }
            }
            if (row != null)
            {
                row.m_Selected = !toggle || !row.m_Selected;
            }
            this.m_SelRow = row;
            this.Invalidate();
        }

        internal void ScrollIntoView(Row row)
        {
            int lTop = this.RowTop(row.Index);
            int lView = this.ClientSize.Height - this.HeaderHeight();
            if (lTop < this.m_ScrollY)
            {
                this.m_ScrollY = lTop;
            }
            else if (lTop + row.HeightDisplay > this.m_ScrollY + lView)
            {
                this.m_ScrollY = lTop + row.HeightDisplay - lView;
            }
            this.ClampScroll();
            this.Invalidate();
        }

        /// <summary>
        /// Selection changes only by mouse or code: there is no keyboard handling, so arrow keys
        /// don't move the selected row as they do in the library's grid.
        /// </summary>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            this.Focus();
            HitTestInfo lHit = this.HitTest(e.Location);
            if (e.Button == MouseButtons.Left && this.Enabled)
            {
                if (lHit.Row == 0 && lHit.Column > 0)
                {
                    this.SortByHeader(this.Cols[lHit.Column]);
                }
                else if (lHit.Row > 0)
                {
                    this.SelectRow(this.Rows[lHit.Row], this.SelectionMode == SelectionModeEnum.ListBox && (Control.ModifierKeys & Keys.Control) != 0);
                    Column lCol = lHit.Column > 0 ? this.Cols[lHit.Column] : null;
                    if (lCol != null && lCol.DataType == typeof(bool) && lCol.AllowEditing)
                    {
                        this[lHit.Row, lHit.Column] = this.GetCellCheck(lHit.Row, lHit.Column) != CheckEnum.Checked;
                    }
                }
            }
            base.OnMouseDown(e);
        }

        /// <summary>
        /// Double-clicking only raises BeforeDoubleClick; no cell editor opens, unlike the
        /// library's grid, where editable text cells are edited in place.
        /// </summary>
        protected override void OnMouseDoubleClick(MouseEventArgs e)
        {
            HitTestInfo lHit = this.HitTest(e.Location);
            this.BeforeDoubleClick?.Invoke(this, new BeforeMouseDownEventArgs(e.Button, lHit.Row, lHit.Column));
            base.OnMouseDoubleClick(e);
        }

        /// <summary>
        /// Only the mouse wheel scrolls, and the grid draws no scroll bars, unlike the library's
        /// grid; one notch (delta 120) moves 3 × DefaultSize pixels, 54 with the default row size
        /// of 18.
        /// </summary>
        protected override void OnMouseWheel(MouseEventArgs e)
        {
            this.m_ScrollY -= e.Delta / 120 * 3 * this.Rows.DefaultSize;
            this.ClampScroll();
            this.Invalidate();
            base.OnMouseWheel(e);
        }

        protected override void OnEnter(EventArgs e)
        {
            base.OnEnter(e);
            this.Invalidate();
        }

        protected override void OnLeave(EventArgs e)
        {
            base.OnLeave(e);
            this.Invalidate();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            e.Graphics.Clear(this.BackColor);
            if (this.m_InInit || this.Rows.Count == 0)
            {
                return;
            }
            List<Column> lCols = this.LayoutColumns();
            int lHeader = this.HeaderHeight();
            this.ClampScroll();
            int lY = lHeader - this.m_ScrollY;
            for (int i = 1; i < this.Rows.Count && lY < this.ClientSize.Height; i++)
            {
                int lHeight = this.Rows[i].HeightDisplay;
                if (lHeight > 0 && lY + lHeight > lHeader)
                {
                    this.PaintRow(e.Graphics, this.Rows[i], lCols, lY, lHeight);
                }
                lY += lHeight;
            }
            this.PaintRow(e.Graphics, this.Rows[0], lCols, 0, lHeader);
        }

        /// <summary>
        /// No rows are reordered here: the handlers of BeforeSort or AfterSort must sort them, for
        /// example through Node.Sort, whereas the library's grid sorts the rows itself and its
        /// BeforeSort arguments can cancel the sort, which these can't.
        /// </summary>
        private void SortByHeader(Column col)
        {
            SortFlags lOrder = col == this.m_SortCol && this.m_SortOrder == SortFlags.Ascending ? SortFlags.Descending : SortFlags.Ascending;
            SortColEventArgs lArgs = new SortColEventArgs(col.Index, lOrder);
            this.BeforeSort?.Invoke(this, lArgs);
            this.m_SortCol = col;
            this.m_SortOrder = lOrder;
            this.AfterSort?.Invoke(this, lArgs);
            this.Invalidate();
        }

        private void PaintRow(Graphics g, Row row, List<Column> cols, int y, int height)
        {
            bool lHigh = row.Selected && row.Index > 0 && (this.HighLight == HighLightEnum.Always || this.Focused);
            foreach (Column lCol in cols)
            {
                this.PaintCell(g, row, lCol, new Rectangle(lCol.m_Left, y, lCol.m_Right - lCol.m_Left, height), lHigh);
            }
            if (this.FocusRect != FocusRectEnum.None && this.Focused && row == this.m_SelRow && cols.Count > 0)
            {
                ControlPaint.DrawFocusRectangle(g, new Rectangle(0, y, cols[cols.Count - 1].m_Right, height));
            }
        }

        private void PaintCell(Graphics g, Row row, Column col, Rectangle rc, bool high)
        {
            CellStyle lBase;
            CellStyle[] lStyles = this.StylesOf(row, col, high, out lBase);
            Cell lCell = row.GetCell(col, false);
            CellBorder lBorder = (lStyles[0] ?? lBase).Border;
            ImageAlignEnum lAlign = Pick(lStyles, s => s.m_ImageAlign, lBase.ImageAlign).Value;
            int lLeft = rc.Left + 2;
            int lRight = rc.Right - 2;

            using (SolidBrush lBrush = new SolidBrush(Pick(lStyles, s => s.m_BackColor, lBase.BackColor).Value))
            {
                g.FillRectangle(lBrush, rc);
            }
            using (Pen lPen = new Pen(lBorder.Color))
            {
                if (lBorder.Direction != BorderDirEnum.Horizontal)
                {
                    g.DrawLine(lPen, rc.Right - 1, rc.Top, rc.Right - 1, rc.Bottom - 1);
                }
                if (lBorder.Direction != BorderDirEnum.Vertical)
                {
                    g.DrawLine(lPen, rc.Left, rc.Bottom - 1, rc.Right - 1, rc.Bottom - 1);
                }
            }
            // Tree nodes are only indented by level and may show an image; no outline lines or
            // expand and collapse buttons are drawn, and nodes can't be collapsed as in the
            // library's tree.
            if (row.Node != null && col.Index == this.Tree.Column)
            {
                lLeft += Math.Max(0, row.m_Level) * TREE_INDENT;
                if (row.Node.Image != null)
                {
                    DrawImage(g, row.Node.Image, lLeft, rc);
                    lLeft += row.Node.Image.Width + 2;
                }
            }
            if (row.Index > 0 && col.DataType == typeof(bool))
            {
                ButtonState lState = (true.Equals(row[col.Index]) ? ButtonState.Checked : ButtonState.Normal) | ButtonState.Flat;
                ControlPaint.DrawCheckBox(g, rc.Left + (rc.Width - 13) / 2, rc.Top + (rc.Height - 13) / 2, 13, 13,
                    col.AllowEditing && this.Enabled ? lState : lState | ButtonState.Inactive);
            }
            Image lImage = lCell == null ? null : lCell.m_Image;
            if (row.Index == 0 && col == this.m_SortCol && !this.Glyphs.Contains(lImage))
            {
                Image lGlyph = this.Glyphs[this.m_SortOrder == SortFlags.Descending ? GlyphEnum.Descending : GlyphEnum.Ascending];
                lRight -= lGlyph.Width;
                DrawImage(g, lGlyph, lRight, rc);
                lRight -= 2;
            }
            if (lImage != null)
            {
                int lX = lAlign == ImageAlignEnum.LeftCenter ? lLeft : lAlign == ImageAlignEnum.RightCenter ? lRight - lImage.Width : rc.Left + (rc.Width - lImage.Width) / 2;
                DrawImage(g, lImage, lX, rc);
                lLeft += lAlign == ImageAlignEnum.LeftCenter ? lImage.Width + 2 : 0;
                lRight -= lAlign == ImageAlignEnum.RightCenter ? lImage.Width + 2 : 0;
            }
            string lText = row.Index == 0 ? col.Caption : col.DataType == typeof(bool) || lCell == null ? null : Convert.ToString(lCell.m_Value);
            TextRenderer.DrawText(g, lText, Pick(lStyles, s => s.m_Font, lBase.Font), Rectangle.FromLTRB(lLeft, rc.Top, lRight, rc.Bottom),
                Pick(lStyles, s => s.m_ForeColor, lBase.ForeColor).Value,
                TextFormatFlags.VerticalCenter | TextFormatFlags.SingleLine | TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix);
        }

        /// <summary>
        /// The styles that apply to a cell, first wins: highlight (selected row), cell style, row style.
        /// baseStyle gets what none of them sets: Fixed for row 0 and column 0, Normal elsewhere.
        /// </summary>
        private CellStyle[] StylesOf(Row row, Column col, bool high, out CellStyle baseStyle)
        {
            bool lFixed = row.Index == 0 || col.Index == 0;
            Cell lCell = row.GetCell(col, false);
            baseStyle = lFixed ? this.Styles.Fixed : this.Styles.Normal;
            return new CellStyle[] { high && !lFixed ? this.Styles.Highlight : null, lCell == null ? null : lCell.m_Style, lFixed ? null : row.Style };
        }

        private static T Pick<T>(CellStyle[] styles, Func<CellStyle, T> get, T fallback)
        {
            foreach (CellStyle lStyle in styles)
            {
                if (lStyle != null && get(lStyle) != null)
                {
                    return get(lStyle);
                }
            }
            return fallback;
        }

        private static void DrawImage(Graphics g, Image image, int x, Rectangle rc)
        {
            g.DrawImage(image, x, rc.Top + (rc.Height - image.Height) / 2, image.Width, image.Height);
        }

        private List<Column> LayoutColumns()
        {
            List<Column> lCols = this.Cols.m_List.Where(c => c.Visible && c.WidthDisplay > 0).ToList();
            int lX = 0;
            foreach (Column lCol in lCols)
            {
                lCol.m_Left = lX;
                lCol.m_Right = lX += lCol.WidthDisplay;
            }
            if (this.ExtendLastCol && lCols.Count > 0)
            {
                lCols[lCols.Count - 1].m_Right = Math.Max(lX, this.ClientSize.Width);
            }
            return lCols;
        }

        private int HeaderHeight()
        {
            return this.Rows.Count > 0 ? this.Rows[0].HeightDisplay : 0;
        }

        private int RowAt(int y)
        {
            int lTop = this.HeaderHeight();
            if (y < 0 || this.Rows.Count == 0)
            {
                return -1;
            }
            if (y < lTop)
            {
                return 0;
            }
            lTop -= this.m_ScrollY;
            for (int i = 1; i < this.Rows.Count; i++)
            {
                int lHeight = this.Rows[i].HeightDisplay;
                if (y >= lTop && y < lTop + lHeight)
                {
                    return i;
                }
                lTop += lHeight;
            }
            return -1;
        }

        private void ClampScroll()
        {
            this.m_ScrollY = Math.Max(0, Math.Min(this.m_ScrollY, this.RowTop(this.Rows.Count) - this.ClientSize.Height + this.HeaderHeight()));
        }

        /// <summary>Top of a data row below the header, unscrolled.</summary>
        private int RowTop(int index)
        {
            return this.Rows.m_List.Skip(1).Take(index - 1).Sum(r => r.HeightDisplay);
        }
    }

    internal class Cell
    {
        internal object m_Value;
        internal Image m_Image;
        internal CellStyle m_Style;
    }

    public class GridTree
    {
        /// <summary>Index of the column that shows the tree indent and node images; -1 for none.</summary>
        public int Column { get; set; } = -1;
    }

    public class GridGlyphs
    {
        private readonly Dictionary<GlyphEnum, Image> m_Images = new Dictionary<GlyphEnum, Image>();

        public Image this[GlyphEnum glyph]
        {
            get
            {
                Image lImage;
                if (!this.m_Images.TryGetValue(glyph, out lImage))
                {
                    Bitmap lBitmap = new Bitmap(9, 5);
                    using (Graphics lGraphics = Graphics.FromImage(lBitmap))
                    {
                        int lTip = glyph == GlyphEnum.Ascending ? 0 : 5;
                        lGraphics.FillPolygon(SystemBrushes.ControlDarkDark, new Point[] { new Point(0, 5 - lTip), new Point(9, 5 - lTip), new Point(4, lTip) });
                    }
                    this.m_Images[glyph] = lImage = lBitmap;
                }
                return lImage;
            }
        }

        internal bool Contains(Image image)
        {
            return image != null && this.m_Images.ContainsValue(image);
        }
    }

    public class Row
    {
        internal readonly C1FlexGrid m_Grid;
        internal int m_Level = int.MaxValue;
        internal bool m_Selected;
        private readonly Dictionary<Column, Cell> m_Cells = new Dictionary<Column, Cell>();
        private int m_Height = -1;
        private CellStyle m_Style;

        internal Row(C1FlexGrid grid)
        {
            this.m_Grid = grid;
            this.Index = -1;
        }

        public int Index { get; internal set; }

        public object UserData { get; set; }

        /// <summary>-1 uses Rows.DefaultSize, 0 hides the row.</summary>
        public int Height
        {
            get { return this.m_Height; }
            set { this.m_Height = value; this.m_Grid.Invalidate(); }
        }

        public CellStyle Style
        {
            get { return this.m_Style; }
            set { this.m_Style = value; this.m_Grid.Invalidate(); }
        }

        public bool Selected
        {
            get { return this.m_Selected; }
            set { this.m_Selected = value; this.m_Grid.Invalidate(); }
        }

        public Node Node { get; internal set; }

        public object this[int col]
        {
            get { return this.GetData(this.m_Grid.Cols[col]); }
            set { this.SetData(this.m_Grid.Cols[col], value); }
        }

        public object this[string colName]
        {
            get { return this.GetData(this.m_Grid.Cols[colName]); }
            set { this.SetData(this.m_Grid.Cols[colName], value); }
        }

        internal int HeightDisplay
        {
            get { return this.m_Height < 0 ? this.m_Grid.Rows.DefaultSize : this.m_Height; }
        }

        internal Cell GetCell(Column col, bool create)
        {
            Cell lCell;
            if (!this.m_Cells.TryGetValue(col, out lCell) && create)
            {
                this.m_Cells[col] = lCell = new Cell();
            }
            return lCell;
        }

        internal object GetData(Column col)
        {
            Cell lCell = this.GetCell(col, false);
            return lCell == null ? null : lCell.m_Value;
        }

        private void SetData(Column col, object value)
        {
            this.GetCell(col, true).m_Value = value;
            this.m_Grid.RaiseCellChanged(this.Index, col.Index);
        }
    }

    public class Node
    {
        private Image m_Image;

        internal Node(Row row)
        {
            this.Row = row;
        }

        public Row Row { get; }

        public Image Image
        {
            get { return this.m_Image; }
            set { this.m_Image = value; this.Row.m_Grid.Invalidate(); }
        }

        public int Children
        {
            get { return this.Row.m_Grid.Rows.CountChildren(this.Row); }
        }

        /// <summary>Reorders the direct children by the values of col1, then col2; each child keeps its subtree.</summary>
        public void Sort(SortFlags order, int col1, int col2)
        {
            C1FlexGrid lGrid = this.Row.m_Grid;
            lGrid.Rows.SortChildren(this.Row, (order & SortFlags.Descending) != 0, lGrid.Cols[col1], lGrid.Cols[col2]);
        }

        public void EnsureVisible()
        {
            this.Row.m_Grid.ScrollIntoView(this.Row);
        }

        public void Select()
        {
            this.Row.m_Grid.SelectRow(this.Row, false);
        }
    }

    public class RowCollection : IEnumerable<Row>
    {
        internal readonly List<Row> m_List = new List<Row>();
        private readonly C1FlexGrid m_Grid;
        private int m_DefaultSize = 18;

        internal RowCollection(C1FlexGrid grid)
        {
            this.m_Grid = grid;
        }

        public int Count
        {
            get
            {
                return this.m_List.Count;
            }
            set
            {
                if (value < this.m_List.Count)
                {
                    this.RemoveRange(value, this.m_List.Count - value);
                }
                while (this.m_List.Count < value)
                {
                    this.Add();
                }
            }
        }

        public int DefaultSize
        {
            get { return this.m_DefaultSize; }
            set { this.m_DefaultSize = value; this.m_Grid.Invalidate(); }
        }

        public Row this[int index]
        {
            get { return this.m_List[index]; }
        }

        public Row Add()
        {
            return this.Insert(this.m_List.Count, int.MaxValue);
        }

        /// <summary>Inserts a node row of the given level (-1 for a root above level 0) at index.</summary>
        public Node InsertNode(int index, int level)
        {
            Row lRow = this.Insert(index, level);
            lRow.Node = new Node(lRow);
            return lRow.Node;
        }

        public void RemoveRange(int start, int count)
        {
            foreach (Row lRow in this.m_List.GetRange(start, count))
            {
                lRow.Index = -1;
            }
            this.m_List.RemoveRange(start, count);
            this.Renumber();
        }

        public IEnumerator<Row> GetEnumerator()
        {
            return this.m_List.ToList().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        internal int CountChildren(Row parent)
        {
            int lCount = 0;
            for (int i = parent.Index + 1; i < this.m_List.Count && this.m_List[i].m_Level > parent.m_Level; i++)
            {
                lCount += this.m_List[i].m_Level == parent.m_Level + 1 ? 1 : 0;
            }
            return lCount;
        }

        internal void SortChildren(Row parent, bool descending, Column col1, Column col2)
        {
            // Each group is a direct child followed by its subtree.
            List<List<Row>> lGroups = new List<List<Row>>();
            int lStart = parent.Index + 1;
            int lEnd = lStart;
            for (; lEnd < this.m_List.Count && this.m_List[lEnd].m_Level > parent.m_Level; lEnd++)
            {
                if (lGroups.Count == 0 || this.m_List[lEnd].m_Level == parent.m_Level + 1)
                {
                    lGroups.Add(new List<Row>());
                }
                lGroups[lGroups.Count - 1].Add(this.m_List[lEnd]);
            }
            Comparer<Row> lComparer = Comparer<Row>.Create((a, b) =>
            {
                int lResult = CompareValues(a.GetData(col1), b.GetData(col1));
                return lResult != 0 ? lResult : CompareValues(a.GetData(col2), b.GetData(col2));
            });
            IEnumerable<List<Row>> lSorted = descending ? lGroups.OrderByDescending(l => l[0], lComparer) : lGroups.OrderBy(l => l[0], lComparer);
            List<Row> lRows = lSorted.SelectMany(l => l).ToList();
            this.m_List.RemoveRange(lStart, lEnd - lStart);
            this.m_List.InsertRange(lStart, lRows);
            this.Renumber();
        }

        /// <summary>Null and empty first, numbers as numbers, same-typed values by their order, else text.</summary>
        private static int CompareValues(object a, object b)
        {
            string lA = Convert.ToString(a, CultureInfo.InvariantCulture);
            string lB = Convert.ToString(b, CultureInfo.InvariantCulture);
            double lNumberA;
            double lNumberB;
            if (lA == "" || lB == "")
            {
                return (lA == "" ? 0 : 1) - (lB == "" ? 0 : 1);
            }
            if (double.TryParse(lA, NumberStyles.Float, CultureInfo.InvariantCulture, out lNumberA)
                && double.TryParse(lB, NumberStyles.Float, CultureInfo.InvariantCulture, out lNumberB))
            {
                return lNumberA.CompareTo(lNumberB);
            }
            if (a is IComparable && a.GetType() == b.GetType())
            {
                return ((IComparable)a).CompareTo(b);
            }
            return string.Compare(Convert.ToString(a), Convert.ToString(b), StringComparison.CurrentCultureIgnoreCase);
        }

        private Row Insert(int index, int level)
        {
            Row lRow = new Row(this.m_Grid);
            lRow.m_Level = level;
            this.m_List.Insert(index, lRow);
            this.Renumber();
            return lRow;
        }

        private void Renumber()
        {
            for (int i = 0; i < this.m_List.Count; i++)
            {
                this.m_List[i].Index = i;
            }
            this.m_Grid.Invalidate();
        }
    }

    public class Column
    {
        internal int m_Left;
        internal int m_Right;
        private readonly C1FlexGrid m_Grid;
        private string m_Caption;
        private bool m_Visible = true;

        internal Column(C1FlexGrid grid)
        {
            this.m_Grid = grid;
            this.AllowEditing = true;
        }

        public int Index { get; internal set; }

        public string Name { get; set; }

        public string Caption
        {
            get { return this.m_Caption; }
            set { this.m_Caption = value; this.m_Grid.Invalidate(); }
        }

        /// <summary>-1 for the default width.</summary>
        public int Width { get; set; } = -1;

        public bool Visible
        {
            get { return this.m_Visible; }
            set { this.m_Visible = value; this.m_Grid.Invalidate(); }
        }

        public bool AllowEditing { get; set; }

        public Type DataType { get; set; }

        internal int WidthDisplay
        {
            get { return this.Width < 0 ? 60 : this.Width; }
        }

        public void Move(int index)
        {
            this.m_Grid.Cols.m_List.Remove(this);
            this.m_Grid.Cols.m_List.Insert(index, this);
            this.m_Grid.Cols.Renumber();
        }
    }

    public class ColumnCollection
    {
        internal readonly List<Column> m_List = new List<Column>();
        private readonly C1FlexGrid m_Grid;

        internal ColumnCollection(C1FlexGrid grid)
        {
            this.m_Grid = grid;
        }

        public int Count
        {
            get { return this.m_List.Count; }
        }

        public Column this[int index]
        {
            get { return this.m_List[index]; }
        }

        public Column this[string name]
        {
            get
            {
                int lIndex = this.IndexOf(name);
                return lIndex < 0 ? null : this.m_List[lIndex];
            }
        }

        public int IndexOf(string name)
        {
            return this.m_List.FindIndex(c => c.Name == name);
        }

        internal void Replace(List<Column> cols)
        {
            this.m_List.Clear();
            this.m_List.AddRange(cols);
            this.Renumber();
        }

        internal void Renumber()
        {
            for (int i = 0; i < this.m_List.Count; i++)
            {
                this.m_List[i].Index = i;
            }
            this.m_Grid.Invalidate();
        }
    }

    public class CellRange
    {
        private readonly Cell m_Cell;
        private readonly C1FlexGrid m_Grid;

        internal CellRange(Cell cell, C1FlexGrid grid)
        {
            this.m_Cell = cell;
            this.m_Grid = grid;
        }

        /// <summary>The cell's own style over the row style; null when it has none.</summary>
        public CellStyle Style
        {
            get { return this.m_Cell.m_Style; }
            set { this.m_Cell.m_Style = value; this.m_Grid.Invalidate(); }
        }
    }

    public class CellBorder
    {
        internal CellBorder()
        {
            this.Color = SystemColors.ControlDark;
        }

        public Color Color { get; set; }
        public BorderDirEnum Direction { get; set; }
    }

    /// <summary>
    /// A named style. What it does not set itself it takes from the Normal style, and Normal takes
    /// its font from the grid.
    /// </summary>
    public class CellStyle
    {
        internal Font m_Font;
        internal Color? m_BackColor;
        internal Color? m_ForeColor;
        internal ImageAlignEnum? m_ImageAlign;
        private readonly CellStyleCollection m_Owner;

        internal CellStyle(CellStyleCollection owner, string name, CellStyle basedOn)
        {
            this.m_Owner = owner;
            this.Name = name;
            this.Border = new CellBorder();
            if (basedOn != null)
            {
                this.m_Font = basedOn.m_Font;
                this.m_BackColor = basedOn.m_BackColor;
                this.m_ForeColor = basedOn.m_ForeColor;
                this.m_ImageAlign = basedOn.m_ImageAlign;
                this.Border.Color = basedOn.Border.Color;
                this.Border.Direction = basedOn.Border.Direction;
            }
        }

        public string Name { get; }

        public Font Font
        {
            get { return this.m_Font ?? (this == this.m_Owner.Normal ? this.m_Owner.m_Grid.Font : this.m_Owner.Normal.Font); }
            set { this.m_Font = value; this.m_Owner.m_Grid.Invalidate(); }
        }

        public Color BackColor
        {
            get { return this.m_BackColor ?? this.m_Owner.Normal.BackColor; }
            set { this.m_BackColor = value; this.m_Owner.m_Grid.Invalidate(); }
        }

        public Color ForeColor
        {
            get { return this.m_ForeColor ?? this.m_Owner.Normal.ForeColor; }
            set { this.m_ForeColor = value; this.m_Owner.m_Grid.Invalidate(); }
        }

        public ImageAlignEnum ImageAlign
        {
            get { return this.m_ImageAlign ?? this.m_Owner.Normal.ImageAlign; }
            set { this.m_ImageAlign = value; this.m_Owner.m_Grid.Invalidate(); }
        }

        public CellBorder Border { get; }
    }

    public class CellStyleCollection
    {
        internal readonly C1FlexGrid m_Grid;
        internal readonly List<CellStyle> m_List = new List<CellStyle>();

        internal CellStyleCollection(C1FlexGrid grid)
        {
            this.m_Grid = grid;
            // Only the Normal, Fixed and Highlight built-in styles exist here; the library's grid
            // has more built-in styles, such as Alternate, Focus and Editor.
            this.Normal = this.AddBuiltIn("Normal", SystemColors.Window, SystemColors.WindowText);
            this.Normal.m_ImageAlign = ImageAlignEnum.LeftCenter;
            this.Fixed = this.AddBuiltIn("Fixed", SystemColors.Control, SystemColors.ControlText);
            this.Highlight = this.AddBuiltIn("Highlight", SystemColors.Highlight, SystemColors.HighlightText);
        }

        public CellStyle Normal { get; }
        public CellStyle Fixed { get; }
        public CellStyle Highlight { get; }

        public CellStyle this[string name]
        {
            get { return this.m_List.Find(s => s.Name == name); }
        }

        public bool Contains(string name)
        {
            return this[name] != null;
        }

        /// <summary>Adds a copy of basedOn (an empty style for null) under name, replacing a style of that name.</summary>
        public CellStyle Add(string name, CellStyle basedOn)
        {
            CellStyle lStyle = new CellStyle(this, name, basedOn);
            this.Remove(name);
            this.m_List.Add(lStyle);
            return lStyle;
        }

        public void Remove(string name)
        {
            this.m_List.RemoveAll(s => s.Name == name);
        }

        private CellStyle AddBuiltIn(string name, Color backColor, Color foreColor)
        {
            CellStyle lStyle = this.Add(name, null);
            lStyle.m_BackColor = backColor;
            lStyle.m_ForeColor = foreColor;
            return lStyle;
        }
    }
}
