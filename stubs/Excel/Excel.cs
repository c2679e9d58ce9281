// Stand-in for Microsoft Excel (a host program, not rebuilt here): only the types and members
// that SOLRINIX.Base.DataGridViewExport calls. The sheet keeps the text put into its cells by
// row and column, and its merged areas (only the upper-left cell of one shows its text); an offset
// before A1 fails as in Excel. SaveCopyAs writes the sheet as lines of tab-separated cells;
// PrintPreview prints them in A4 pages, with the print title rows atop each later page and the
// centre footer under each page.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Excel
{
    public enum XlWBATemplate { xlWBATWorksheet = -4167 }
    public enum XlPaperSize { xlPaperA4 = 9 }
    public enum XlPageOrientation { xlPortrait = 1 }
    public enum XlHAlign { xlHAlignCenter = -4108, xlHAlignLeft = -4131, xlHAlignRight = -4152 }

    public class Application
    {
        public Workbooks Workbooks { get; } = new Workbooks();
        public Window ActiveWindow { get; } = new Window();
        public bool Visible { get; set; }

        public double InchesToPoints(double inches)
        {
            return inches * 72;
        }

        /// <summary>
        /// Does nothing in this stub, while Excel's Quit closes the Excel application.
        /// </summary>
        public void Quit()
        {
        }
    }

    public class ApplicationClass : Application
    {
    }

    public class Window
    {
        public bool FreezePanes { get; set; }
    }

    public class Workbooks
    {
        public Workbook Add(object template)
        {
            return new Workbook();
        }
    }

    public class Workbook
    {
        public Sheets Worksheets { get; } = new Sheets();
        public bool Saved { get; set; }

        /// <summary>
        /// Writes tab-separated text in this stub, while Excel's SaveCopyAs saves a workbook file
        /// in Excel's own format.
        /// </summary>
        public void SaveCopyAs(object filename)
        {
            File.WriteAllLines((string)filename, Worksheets.First.Lines());
        }

        /// <summary>
        /// Prints the pages to the console and ignores enableChanges, while Excel opens its print
        /// preview window.
        /// </summary>
        public void PrintPreview(object enableChanges)
        {
            Worksheet sheet = Worksheets.First;
            List<string> lines = sheet.Lines().ToList();
            // A4 纵向 842 磅高, 默认行高 15 磅; 标题行 "$m:$n"
            int perPage = (int)((842 - sheet.PageSetup.TopMargin - sheet.PageSetup.BottomMargin) / 15);
            int[] titles = sheet.PageSetup.PrintTitleRows.Trim().Split(':').Select(r => int.Parse(r.TrimStart('$'))).ToArray();
            List<List<string>> pages = new List<List<string>>();
            for (int next = 0; next < lines.Count;)
            {
                List<string> page = pages.Count == 0 ? new List<string>()
                    : lines.GetRange(titles[0] - 1, Math.Min(titles[1], lines.Count) - titles[0] + 1);
                int count = Math.Min(perPage - page.Count, lines.Count - next);
                page.AddRange(lines.GetRange(next, count));
                next += count;
                pages.Add(page);
            }
            for (int p = 0; p < pages.Count; p++)
            {
                pages[p].ForEach(Console.WriteLine);
                Console.WriteLine(sheet.PageSetup.CenterFooter.Replace("&P", (p + 1).ToString()).Replace("&N", pages.Count.ToString()));
            }
        }
    }

    public class Sheets
    {
        internal readonly Worksheet First = new Worksheet();

        public object this[object index]
        {
            // Any index but 1 gives null in this stub, unlike Excel, which throws for an index
            // with no sheet.
            get { return (int)index == 1 ? First : null; }
        }
    }

    public class Worksheet
    {
        internal readonly Dictionary<Tuple<int, int>, string> Cells = new Dictionary<Tuple<int, int>, string>();
        // 合并区域: 首行, 首列, 行数, 列数
        internal readonly List<int[]> Merged = new List<int[]>();

        public string Name { get; set; }
        public PageSetup PageSetup { get; } = new PageSetup();

        /// <summary>
        /// cell2 is ignored and the result is always one cell, while Excel spans the range from
        /// cell1 to cell2.
        /// </summary>
        public Range get_Range(object cell1, object cell2)
        {
            string cell = (string)cell1;
            int column = 0;
            foreach (char c in cell.TakeWhile(char.IsLetter))
            {
                column = column * 26 + char.ToUpper(c) - 'A' + 1;
            }
            int row = int.Parse(new string(cell.SkipWhile(char.IsLetter).ToArray()));
            return new Range(this, row, column, 1, 1);
        }

        internal IEnumerable<string> Lines()
        {
            int rows = Cells.Keys.Select(k => k.Item1).DefaultIfEmpty(0).Max();
            int columns = Cells.Keys.Select(k => k.Item2).DefaultIfEmpty(0).Max();
            for (int r = 1; r <= rows; r++)
            {
                string[] texts = new string[columns];
                for (int c = 1; c <= columns; c++)
                {
                    string text;
                    bool hidden = Merged.Any(m => r >= m[0] && r < m[0] + m[2] && c >= m[1] && c < m[1] + m[3] && (r != m[0] || c != m[1]));
                    texts[c - 1] = !hidden && Cells.TryGetValue(Tuple.Create(r, c), out text) ? text : "";
                }
                yield return string.Join("\t", texts);
            }
        }
    }

    public class PageSetup
    {
        public string CenterFooter { get; set; }
        public double TopMargin { get; set; }
        public double BottomMargin { get; set; }
        public double LeftMargin { get; set; }
        public double RightMargin { get; set; }
        public double HeaderMargin { get; set; }
        public double FooterMargin { get; set; }
        public bool CenterHorizontally { get; set; }
        public string PrintTitleRows { get; set; }
        public XlPaperSize PaperSize { get; set; }
        public XlPageOrientation Orientation { get; set; }
    }

    public class Range
    {
        private readonly Worksheet _sheet;
        private readonly int _row, _column, _rows, _columns;

        internal Range(Worksheet sheet, int row, int column, int rows, int columns)
        {
            _sheet = sheet;
            _row = row;
            _column = column;
            _rows = rows;
            _columns = columns;
        }

        public Range get_Resize(object rows, object columns)
        {
            return new Range(_sheet, _row, _column, (int)rows, (int)columns);
        }

        public Range get_Offset(object rows, object columns)
        {
            if (_row + (int)rows < 1 || _column + (int)columns < 1)
            {
                throw new COMException("Exception from HRESULT: 0x800A03EC", unchecked((int)0x800A03EC));
            }
            return new Range(_sheet, _row + (int)rows, _column + (int)columns, _rows, _columns);
        }

        // 标量写入首个单元格，数组沿首行依次写入
        public object Value2
        {
            // An empty cell throws KeyNotFoundException in this stub, while Excel's Value2 gives
            // null.
            get { return _sheet.Cells[Tuple.Create(_row, _column)]; }
            set
            {
                object[] values = value as object[] ?? new[] { value };
                for (int i = 0; i < values.Length; i++)
                {
                    _sheet.Cells[Tuple.Create(_row, _column + i)] = Convert.ToString(values[i]);
                }
            }
        }

        public Range Cells { get { return this; } }
        /// <summary>
        /// All three give the same range in this stub, while in Excel EntireRow and EntireColumn
        /// cover whole rows and columns.
        /// </summary>
        public Range EntireRow { get { return this; } }
        public Range EntireColumn { get { return this; } }
        public Font Font { get; } = new Font();
        public Borders Borders { get; } = new Borders();
        public object MergeCells
        {
            set
            {
                if ((bool)value)
                {
                    _sheet.Merged.Add(new[] { _row, _column, _rows, _columns });
                }
            }
        }
        public object RowHeight { get; set; }
        public object ColumnWidth { get; set; }
        public object WrapText { get; set; }
        public object HorizontalAlignment { get; set; }
        public object NumberFormatLocal { get; set; }

        public object AutoFit()
        {
            return true;
        }

        public object Select()
        {
            return true;
        }
    }

    public class Font
    {
        public object Size { get; set; }
        public object Bold { get; set; }
    }

    public class Borders
    {
        public object LineStyle { get; set; }
    }
}
