// Stand-in for ComponentOne's C1Excel, which no package registry serves. It holds only the members
// that CPrt2XLS calls and hands the writing of a real .xls (BIFF8) file on to NPOI's HSSF workbook.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;

namespace C1.C1Excel
{
    public enum XLAlignHorzEnum { Left, Center, Right }

    public class XLStyle
    {
        public XLStyle(C1XLBook book) { }

        public Font Font { get; set; }
        public XLAlignHorzEnum AlignHorz { get; set; }
        public string Format { get; set; }
    }

    public class XLCell
    {
        public object Value { get; set; }
        public XLStyle Style { get; set; }
    }

    public class XLSheet
    {
        internal readonly Dictionary<Tuple<int, int>, XLCell> Cells = new Dictionary<Tuple<int, int>, XLCell>();

        public XLCell this[int row, int col]
        {
            get
            {
                XLCell cell;
                Tuple<int, int> place = Tuple.Create(row, col);
                if (!Cells.TryGetValue(place, out cell)) { Cells[place] = cell = new XLCell(); }
                return cell;
            }
        }
    }

    public class XLSheetCollection
    {
        private readonly List<XLSheet> m_sheets = new List<XLSheet> { new XLSheet() };

        public XLSheet this[int index] { get { return m_sheets[index]; } }
    }

    public class C1XLBook : IDisposable
    {
        public XLSheetCollection Sheets { get; } = new XLSheetCollection();

        /// <summary>Writes the first sheet to an .xls file; cells with equal styles share one workbook style.</summary>
        public void Save(string fileName)
        {
            HSSFWorkbook book = new HSSFWorkbook();
            ISheet sheet = book.CreateSheet("Sheet1");
            Dictionary<string, ICellStyle> styles = new Dictionary<string, ICellStyle>();
            foreach (KeyValuePair<Tuple<int, int>, XLCell> item in Sheets[0].Cells)
            {
                IRow row = sheet.GetRow(item.Key.Item1) ?? sheet.CreateRow(item.Key.Item1);
                ICell cell = row.CreateCell(item.Key.Item2);
                object value = item.Value.Value;
                if (value is int || value is double) { cell.SetCellValue(Convert.ToDouble(value)); }
                else if (value is DateTime) { cell.SetCellValue((DateTime)value); }
                else if (value != null) { cell.SetCellValue(value.ToString()); }
                if (item.Value.Style != null) { cell.CellStyle = GetStyle(book, styles, item.Value.Style); }
            }
            using (FileStream file = new FileStream(fileName, FileMode.Create, FileAccess.Write))
            {
                book.Write(file);
            }
        }

        private static ICellStyle GetStyle(HSSFWorkbook book, Dictionary<string, ICellStyle> styles, XLStyle style)
        {
            Font font = style.Font;
            string key = font == null ? "" : font.OriginalFontName + "|" + font.SizeInPoints + "|" + font.Style;
            key += "|" + style.AlignHorz + "|" + style.Format;
            ICellStyle cellStyle;
            if (styles.TryGetValue(key, out cellStyle)) { return cellStyle; }
            cellStyle = book.CreateCellStyle();
            if (font != null)
            {
                IFont xlfont = book.CreateFont();
                xlfont.FontName = font.OriginalFontName;
                xlfont.FontHeightInPoints = font.SizeInPoints;
                xlfont.IsBold = font.Bold;
                xlfont.IsItalic = font.Italic;
                if (font.Underline) { xlfont.Underline = FontUnderlineType.Single; }
                cellStyle.SetFont(xlfont);
            }
            cellStyle.Alignment = style.AlignHorz == XLAlignHorzEnum.Center ? HorizontalAlignment.Center
                : style.AlignHorz == XLAlignHorzEnum.Right ? HorizontalAlignment.Right : HorizontalAlignment.Left;
            if (style.Format != null) { cellStyle.DataFormat = book.CreateDataFormat().GetFormat(style.Format); }
            return styles[key] = cellStyle;
        }

        public void Dispose() { }
    }
}
