/*
 * Copies a WinForms DataGridView into a new Excel workbook through COM interop, then either saves
 * a copy to disk and opens it, or shows Excel's print preview. All four output methods follow the
 * same steps: start Excel, add a one-sheet workbook, set up an A4 portrait page with a page-number
 * footer, write the sheet, autofit the columns, freeze the header, and quit Excel. Export and
 * Print first write a three-row block (caption, operator and date, header), so data starts in row
 * 4. ExportNoTitle and PrintNoTitle put the header in row 1 and data from row 2. SaveFileName and
 * OpenFileName supply paths, using an empty string for a cancelled dialog. The language argument
 * picks Chinese text when it equals CHN (0) and English for any other value.
 */
using System;
using System.Windows.Forms;
using System.Collections;
using System.Data;
using System.IO;
using System.Diagnostics;
using Excel = Microsoft.Office.Interop.Excel;

namespace SOLRINIX.Base
{
    /// <summary>
    /// 数据导出到EXCEL
    /// </summary>
    public class DataGridViewExport
    {
        /// <summary>
        /// 中文
        /// </summary>
        private const int CHN = 0;

        /// <summary>
        /// 英文
        /// </summary>
        private const int ENG = 1;

        /// <summary>
        /// 保存Excel文件对话框
        /// </summary>
        public static string SaveFileName(string title)
        {
            SaveFileDialog filedialog = new SaveFileDialog();
            filedialog.DefaultExt = "xls";
            filedialog.Filter = "Excel|*.xls";
            // The default name is the title followed by the year, month and day. They are joined
            // as plain numbers with no zero padding or separators.
            filedialog.FileName = title + DateTime.Now.Year.ToString() + DateTime.Now.Month.ToString() + DateTime.Now.Day.ToString();
            // The dialog's result is not checked; the returned path decides instead.
            filedialog.ShowDialog();
            string filepath = filedialog.FileName;
            // A cancelled dialog leaves FileName as the bare default name, which has no drive
            // colon, so callers get "". A chosen path such as C:\x.xls contains ":" and is
            // returned.
            if (filepath.IndexOf(":") < 0) return "";
            return filepath;

        }

        /// <summary>
        /// 打开Excel文件对话框
        /// </summary>
        public static string OpenFileName()
        {
            OpenFileDialog filedialog = new OpenFileDialog();
            filedialog.DefaultExt = "xls";
            filedialog.Filter = "Excel|*.xls";
            filedialog.ShowDialog();
            string filepath = filedialog.FileName;
            // Here there is no default name, so a cancelled dialog leaves FileName empty, and the
            // colon test returns "".
            if (filepath.IndexOf(":") < 0) return "";
            return filepath;
        }

        /// <summary>
        /// 导出
        /// </summary>
        public static void Export(DataGridView gridView, string caption, string saveFileName, int language, string user)
        {
            /// 导出是否成功
            bool OK = false;
            // Starts a separate Excel process through COM. Every later call in this method goes to
            // this instance, and it is closed by Quit at the end.
            Excel::Application excel = new Excel::ApplicationClass();
            if (excel == null)
            {
                MessageBox.Show((language == CHN) ? "无法创建Excel对象,可能您的机子未安装Excel." : "Can not create Excel object, it may not install Excel on your machine.");
                return;
            }
            Excel::Workbooks workbooks = excel.Workbooks;
            // The xlWBATWorksheet template creates a workbook holding exactly one worksheet. COM
            // collections are 1-based, so Worksheets[1] is that sheet.
            Excel::Workbook workbook = workbooks.Add(Excel::XlWBATemplate.xlWBATWorksheet);
            Excel::Worksheet worksheet = (Excel::Worksheet)workbook.Worksheets[1];
            //--页脚设置
            worksheet.PageSetup.CenterFooter = (language == CHN) ? "第   &P   页，共   &N   页 " : "Page  &P  of  &N";
            //--页面
            worksheet.PageSetup.TopMargin = excel.InchesToPoints(0.590551181102362);
            // InchesToPoints converts inches to points at 72 per inch; for example, the 0.2 inch
            // right margin becomes 14.4 points.
            worksheet.PageSetup.BottomMargin = excel.InchesToPoints(0.590551181102362);
            worksheet.PageSetup.LeftMargin = excel.InchesToPoints(0.393700787401575);
            worksheet.PageSetup.RightMargin = excel.InchesToPoints(0.2);
            worksheet.PageSetup.HeaderMargin = excel.InchesToPoints(0.393700787401575);
            worksheet.PageSetup.FooterMargin = excel.InchesToPoints(0.393700787401575);
            //--是否水平居中
            worksheet.PageSetup.CenterHorizontally = true;
            //--标题打印范围1到3行，每页都打印
            worksheet.PageSetup.PrintTitleRows = "$1:$3 ";
            //--纸张：A4
            worksheet.PageSetup.PaperSize = Excel::XlPaperSize.xlPaperA4;
            //--方向：纵向

            worksheet.PageSetup.Orientation = Excel::XlPageOrientation.xlPortrait;
            //--工作表名称
            worksheet.Name = caption;
            //--单元格
            Excel::Range range = worksheet.get_Range("A1", Type.Missing).get_Resize(1, gridView.ColumnCount);
            // Row 1 is the caption, merged across as many cells as the grid has columns. With 7
            // columns this is A1:G1.
            range.MergeCells = true;
            range.Font.Size = 18;
            range.Font.Bold = true;
            range.HorizontalAlignment = Excel::XlHAlign.xlHAlignCenter;
            range.Value2 = caption;

            // Row 2, left half: integer division gives ColumnCount / 2 cells. With 7 columns that
            // is 3 cells, A2:C2, holding the operator name.
            range = range.get_Offset(1, 0).get_Resize(1, gridView.ColumnCount / 2);
            range.Font.Size = 10;
            range.MergeCells = true;
            range.HorizontalAlignment = Excel::XlHAlign.xlHAlignLeft;
            range.Value2 = string.Format((language == CHN) ? "    操作员: {0}" : "    Operator: {0}", user);
            // Moves right by ColumnCount / 2 + ColumnCount % 2 and keeps the same width. With 7
            // columns that is 3 + 1 = 4, giving E2:G2. For an odd count, the middle cell (D2)
            // stays empty, so the two halves never overlap.
            range = range.get_Offset(0, gridView.ColumnCount / 2 + gridView.ColumnCount % 2).get_Resize(1, gridView.ColumnCount / 2);
            range.Font.Size = 10;
            range.MergeCells = true;
            range.HorizontalAlignment = Excel::XlHAlign.xlHAlignRight;
            // Quoted parts of the format are literal text. The trailing spaces inside the format
            // keep the right-aligned date away from the cell's edge.
            range.Value2 = string.Format((language == CHN) ? "日期: {0:yyyy'年'M'月'd'日'    }" : "Date: {0:yyyy'-'M'-'d    }", DateTime.Today);

            // Undoes the rightward shift and moves down one row. With 7 columns the offset is (1,
            // -4) from E2, which gives A3, resized to the full width A3:G3. This is the header
            // row.
            range = range.get_Offset(1, -(gridView.ColumnCount / 2 + gridView.ColumnCount % 2)).get_Resize(1, gridView.ColumnCount);
            range.Cells.Borders.LineStyle = 1;
            range.Font.Size = 10;
            range.Font.Bold = true;
            // Sets a fixed header height and a narrow starting width, with wrapping so long header
            // text breaks onto several lines. AutoFit later recomputes the column widths.
            range.EntireRow.RowHeight = 24.5;
            range.EntireColumn.ColumnWidth = 6.25;
            range.WrapText = true;
            range.HorizontalAlignment = Excel::XlHAlign.xlHAlignCenter;
            //--表头
            ArrayList headerText = new ArrayList();
            // Takes every column in the Columns collection in collection order, so the header
            // array has exactly ColumnCount entries.
            foreach (DataGridViewColumn column in gridView.Columns)
            {
                headerText.Add(column.HeaderText.ToString());
            }
            // Assigning an object array to a one-row range fills its cells left to right, one
            // element per cell.
            range.Value2 = headerText.ToArray();
            //--数据
            foreach (DataGridViewRow row in gridView.Rows)
            {
                // Each grid row moves the range down one sheet row, so the first data row lands
                // directly under the header.
                range = range.get_Offset(1, 0);
                range.Cells.Borders.LineStyle = 1;
                range.Font.Size = 10;
                // The "@" text format is applied before the values are written. Values such as
                // leading-zero codes then stay as typed text instead of being converted to
                // numbers.
                range.NumberFormatLocal = "@";
                range.HorizontalAlignment = Excel::XlHAlign.xlHAlignCenter;
                ArrayList rowValue = new ArrayList();
                foreach (DataGridViewCell cell in row.Cells)
                {
                    // FormattedValue is the text as the grid displays it, so formatting applied by
                    // the grid carries into the sheet.
                    rowValue.Add(cell.FormattedValue.ToString());
                }
                range.Value2 = rowValue.ToArray();
            }
            //--自动调整列宽
            range.EntireColumn.AutoFit();
            //--冻结表头
            worksheet.get_Range("A4", Type.Missing).Select();
            // Selecting A4 and then freezing panes keeps rows 1–3 fixed while scrolling. The range
            // at this point is the last data row, but EntireColumn in the autofit above covers
            // whole columns, so every row counts toward the width.
            excel.ActiveWindow.FreezePanes = true;
            //--显示excel
            excel.Visible = true;

            // An empty path, as returned by a cancelled dialog, skips saving, and OK stays false.
            if (saveFileName != "")
            {
                try
                {
                    // Marks the workbook as saved so that Quit below does not prompt about unsaved
                    // changes. SaveCopyAs writes the file without renaming the open workbook.
                    workbook.Saved = true;
                    workbook.SaveCopyAs(saveFileName);
                    OK = true;
                }
                catch (Exception ex)
                {
                    // SaveCopyAs fails, for example, when a file with that name is open and locked
                    // in another program; the message adds Excel's own error text.
                    OK = false;
                    MessageBox.Show((language == CHN) ? "导出文件时出错,文件可能正被打开!\n" + ex.Message : "An error occurred while export file, the file may now be opened!\n" + ex.Message);
                }
            }
            else
            {
                OK = false;
            }

            // Closes the Excel instance started above, including the visible window shown a moment
            // earlier.
            excel.Quit();

            excel = null;
            // Dropping the reference and forcing a collection lets the runtime release its COM
            // wrapper for the Excel application.
            System.GC.Collect();

            if (OK == true && File.Exists(saveFileName))
            {
                // Opens the saved file with the program associated with its extension. This
                // happens only after a successful save and if the file exists on disk.
                System.Diagnostics.Process.Start(saveFileName);
            }
        }

        /// <summary>
        /// 导出
        /// </summary>
        public static void ExportNoTitle(DataGridView gridView, string caption, string saveFileName, int language)
        {
            /// 导出是否成功
            bool OK = false;
            // Same steps as Export, without the caption and operator/date rows.
            Excel::Application excel = new Excel::ApplicationClass();
            if (excel == null)
            {
                MessageBox.Show((language == CHN) ? "无法创建Excel对象,可能您的机子未安装Excel." : "Can not create Excel object, it may not install Excel on your machine.");
                return;
            }
            Excel::Workbooks workbooks = excel.Workbooks;
            Excel::Workbook workbook = workbooks.Add(Excel::XlWBATemplate.xlWBATWorksheet);
            Excel::Worksheet worksheet = (Excel::Worksheet)workbook.Worksheets[1];
            //--页脚设置
            worksheet.PageSetup.CenterFooter = (language == CHN) ? "第   &P   页，共   &N   页 " : "Page  &P  of  &N";
            //--页面
            worksheet.PageSetup.TopMargin = excel.InchesToPoints(0.590551181102362);
            worksheet.PageSetup.BottomMargin = excel.InchesToPoints(0.590551181102362);
            worksheet.PageSetup.LeftMargin = excel.InchesToPoints(0.393700787401575);
            worksheet.PageSetup.RightMargin = excel.InchesToPoints(0.2);
            worksheet.PageSetup.HeaderMargin = excel.InchesToPoints(0.393700787401575);
            worksheet.PageSetup.FooterMargin = excel.InchesToPoints(0.393700787401575);
            //--是否水平居中
            worksheet.PageSetup.CenterHorizontally = true;
            //--标题打印范围第1行，每页都打印
            worksheet.PageSetup.PrintTitleRows = "$1:$1 ";
            //--纸张：A4
            worksheet.PageSetup.PaperSize = Excel::XlPaperSize.xlPaperA4;
            //--方向：纵向

            worksheet.PageSetup.Orientation = Excel::XlPageOrientation.xlPortrait;
            //--工作表名称
            worksheet.Name = caption;
            //--单元格
            Excel::Range range = worksheet.get_Range("A1", Type.Missing).get_Resize(1, gridView.ColumnCount);
            // The header goes directly into row 1, A1 across ColumnCount cells, with the same
            // border, wrap and width settings as Export's header row.
            range.Cells.Borders.LineStyle = 1;
            range.Font.Size = 10;
            range.Font.Bold = true;
            range.EntireRow.RowHeight = 24.5;
            range.EntireColumn.ColumnWidth = 6.25;
            range.WrapText = true;
            range.HorizontalAlignment = Excel::XlHAlign.xlHAlignCenter;
            //--表头
            ArrayList headerText = new ArrayList();
            foreach (DataGridViewColumn column in gridView.Columns)
            {
                headerText.Add(column.HeaderText.ToString());
            }
            range.Value2 = headerText.ToArray();
            //--数据
            foreach (DataGridViewRow row in gridView.Rows)
            {
                // The first data row is row 2 here.
                range = range.get_Offset(1, 0);
                range.Cells.Borders.LineStyle = 1;
                range.Font.Size = 10;
                range.NumberFormatLocal = "@";
                range.HorizontalAlignment = Excel::XlHAlign.xlHAlignCenter;
                ArrayList rowValue = new ArrayList();
                foreach (DataGridViewCell cell in row.Cells)
                {
                    rowValue.Add(cell.FormattedValue.ToString());
                }
                range.Value2 = rowValue.ToArray();
            }
            //--自动调整列宽
            range.EntireColumn.AutoFit();
            //--冻结表头
            worksheet.get_Range("A2", Type.Missing).Select();
            // Freezing at A2 keeps only the header row fixed.
            excel.ActiveWindow.FreezePanes = true;
            //--显示excel
            excel.Visible = true;

            // Saving, quitting and opening the file follow the same path as in Export.
            if (saveFileName != "")
            {
                try
                {
                    workbook.Saved = true;
                    workbook.SaveCopyAs(saveFileName);
                    OK = true;
                }
                catch (Exception ex)
                {
                    OK = false;
                    MessageBox.Show((language == CHN) ? "导出文件时出错,文件可能正被打开!\n" + ex.Message : "An error occurred while export file, the file may now be opened!\n" + ex.Message);
                }
            }
            else
            {
                OK = false;
            }

            excel.Quit();

            excel = null;
            System.GC.Collect();

            if (OK == true && File.Exists(saveFileName))
            {
                System.Diagnostics.Process.Start(saveFileName);
            }
        }

        /// <summary>
        /// 打印
        /// </summary>
        public static void Print(DataGridView gridView, string caption, string saveFileName, int language, string user)
        {
            // Builds the same sheet as Export, but sends it to print preview instead of saving a
            // file.
            Excel::Application excel = new Excel::ApplicationClass();
            if (excel == null)
            {
                MessageBox.Show((language == CHN) ? "无法创建Excel对象,可能您的机子未安装Excel." : "Can not create Excel object, it may not install Excel on your machine.");
                return;
            }
            Excel::Workbooks workbooks = excel.Workbooks;
            Excel::Workbook workbook = workbooks.Add(Excel::XlWBATemplate.xlWBATWorksheet);
            Excel::Worksheet worksheet = (Excel::Worksheet)workbook.Worksheets[1];
            //--页脚设置
            worksheet.PageSetup.CenterFooter = (language == CHN) ? "第   &P   页，共   &N   页 " : "Page  &P  of  &N";
            //--页面
            worksheet.PageSetup.TopMargin = excel.InchesToPoints(0.590551181102362);
            worksheet.PageSetup.BottomMargin = excel.InchesToPoints(0.590551181102362);
            worksheet.PageSetup.LeftMargin = excel.InchesToPoints(0.393700787401575);
            worksheet.PageSetup.RightMargin = excel.InchesToPoints(0.2);
            worksheet.PageSetup.HeaderMargin = excel.InchesToPoints(0.393700787401575);
            worksheet.PageSetup.FooterMargin = excel.InchesToPoints(0.393700787401575);
            //--是否水平居中
            worksheet.PageSetup.CenterHorizontally = true;
            //--标题打印范围1到3行，每页都打印
            worksheet.PageSetup.PrintTitleRows = "$1:$3 ";
            //--纸张：A4
            worksheet.PageSetup.PaperSize = Excel::XlPaperSize.xlPaperA4;
            //--方向：纵向

            worksheet.PageSetup.Orientation = Excel::XlPageOrientation.xlPortrait;
            //--工作表名称
            worksheet.Name = caption;
            //--单元格
            Excel::Range range = worksheet.get_Range("A1", Type.Missing).get_Resize(1, gridView.ColumnCount);
            range.MergeCells = true;
            range.Font.Size = 18;
            range.Font.Bold = true;
            range.HorizontalAlignment = Excel::XlHAlign.xlHAlignCenter;
            range.Value2 = caption;

            range = range.get_Offset(1, 0).get_Resize(1, gridView.ColumnCount / 2);
            range.Font.Size = 10;
            range.MergeCells = true;
            range.HorizontalAlignment = Excel::XlHAlign.xlHAlignLeft;
            range.Value2 = string.Format((language == CHN) ? "    操作员: {0}" : "    Operator: {0}", user);
            range = range.get_Offset(0, gridView.ColumnCount / 2 + gridView.ColumnCount % 2).get_Resize(1, gridView.ColumnCount / 2);
            range.Font.Size = 10;
            range.MergeCells = true;
            range.HorizontalAlignment = Excel::XlHAlign.xlHAlignRight;
            range.Value2 = string.Format((language == CHN) ? "日期: {0:yyyy'年'M'月'd'日'    }" : "Date: {0:yyyy'-'M'-'d    }", DateTime.Today);

            range = range.get_Offset(1, -(gridView.ColumnCount / 2 + gridView.ColumnCount % 2)).get_Resize(1, gridView.ColumnCount);
            range.Cells.Borders.LineStyle = 1;
            range.Font.Size = 10;
            range.Font.Bold = true;
            range.EntireRow.RowHeight = 24.5;
            range.EntireColumn.ColumnWidth = 6.25;
            range.WrapText = true;
            range.HorizontalAlignment = Excel::XlHAlign.xlHAlignCenter;
            //--表头
            ArrayList headerText = new ArrayList();
            foreach (DataGridViewColumn column in gridView.Columns)
            {
                headerText.Add(column.HeaderText.ToString());
            }
            range.Value2 = headerText.ToArray();
            //--数据
            foreach (DataGridViewRow row in gridView.Rows)
            {
                range = range.get_Offset(1, 0);
                range.Cells.Borders.LineStyle = 1;
                range.Font.Size = 10;
                range.NumberFormatLocal = "@";
                range.HorizontalAlignment = Excel::XlHAlign.xlHAlignCenter;
                ArrayList rowValue = new ArrayList();
                foreach (DataGridViewCell cell in row.Cells)
                {
                    rowValue.Add(cell.FormattedValue.ToString());
                }
                range.Value2 = rowValue.ToArray();
            }
            //--自动调整列宽
            range.EntireColumn.AutoFit();
            //--冻结表头
            worksheet.get_Range("A4", Type.Missing).Select();
            excel.ActiveWindow.FreezePanes = true;
            //--显示excel
            excel.Visible = true;

            // Shows Excel's print preview for the workbook. Passing true allows page setup changes
            // from inside the preview.
            workbook.PrintPreview(true);
            // The workbook is never written to disk. Marking it saved lets Quit close Excel
            // without asking whether to save.
            workbook.Saved = true;
            excel.Quit();

            excel = null;
            System.GC.Collect();
        }

        /// <summary>
        /// 打印
        /// </summary>
        public static void PrintNoTitle(DataGridView gridView, string caption, string saveFileName, int language)
        {
            // Builds the same sheet as ExportNoTitle and shows print preview instead of saving.
            Excel::Application excel = new Excel::ApplicationClass();
            if (excel == null)
            {
                MessageBox.Show((language == CHN) ? "无法创建Excel对象,可能您的机子未安装Excel." : "Can not create Excel object, it may not install Excel on your machine.");
                return;
            }
            Excel::Workbooks workbooks = excel.Workbooks;
            Excel::Workbook workbook = workbooks.Add(Excel::XlWBATemplate.xlWBATWorksheet);
            Excel::Worksheet worksheet = (Excel::Worksheet)workbook.Worksheets[1];
            //--页脚设置
            worksheet.PageSetup.CenterFooter = (language == CHN) ? "第   &P   页，共   &N   页 " : "Page  &P  of  &N";
            //--页面
            worksheet.PageSetup.TopMargin = excel.InchesToPoints(0.590551181102362);
            worksheet.PageSetup.BottomMargin = excel.InchesToPoints(0.590551181102362);
            worksheet.PageSetup.LeftMargin = excel.InchesToPoints(0.393700787401575);
            worksheet.PageSetup.RightMargin = excel.InchesToPoints(0.2);
            worksheet.PageSetup.HeaderMargin = excel.InchesToPoints(0.393700787401575);
            worksheet.PageSetup.FooterMargin = excel.InchesToPoints(0.393700787401575);
            //--是否水平居中
            worksheet.PageSetup.CenterHorizontally = true;
            //--标题打印范围第1行，每页都打印
            worksheet.PageSetup.PrintTitleRows = "$1:$1 ";
            //--纸张：A4
            worksheet.PageSetup.PaperSize = Excel::XlPaperSize.xlPaperA4;
            //--方向：纵向

            worksheet.PageSetup.Orientation = Excel::XlPageOrientation.xlPortrait;
            //--工作表名称
            worksheet.Name = caption;
            //--单元格
            Excel::Range range = worksheet.get_Range("A1", Type.Missing).get_Resize(1, gridView.ColumnCount);
            // Row 1 holds the header, so data rows start at row 2.
            range.Cells.Borders.LineStyle = 1;
            range.Font.Size = 10;
            range.Font.Bold = true;
            range.EntireRow.RowHeight = 24.5;
            range.EntireColumn.ColumnWidth = 6.25;
            range.WrapText = true;
            range.HorizontalAlignment = Excel::XlHAlign.xlHAlignCenter;
            //--表头
            ArrayList headerText = new ArrayList();
            foreach (DataGridViewColumn column in gridView.Columns)
            {
                headerText.Add(column.HeaderText.ToString());
            }
            range.Value2 = headerText.ToArray();
            //--数据
            foreach (DataGridViewRow row in gridView.Rows)
            {
                range = range.get_Offset(1, 0);
                range.Cells.Borders.LineStyle = 1;
                range.Font.Size = 10;
                range.NumberFormatLocal = "@";
                range.HorizontalAlignment = Excel::XlHAlign.xlHAlignCenter;
                ArrayList rowValue = new ArrayList();
                foreach (DataGridViewCell cell in row.Cells)
                {
                    rowValue.Add(cell.FormattedValue.ToString());
                }
                range.Value2 = rowValue.ToArray();
            }
            //--自动调整列宽
            range.EntireColumn.AutoFit();
            //--冻结表头
            worksheet.get_Range("A2", Type.Missing).Select();
            // Freezing at A2 keeps the header row in view.
            excel.ActiveWindow.FreezePanes = true;
            //--显示excel
            excel.Visible = true;

            // After the preview, the workbook is marked saved and Excel quits, so nothing remains
            // on disk.
            workbook.PrintPreview(true);
            workbook.Saved = true;
            excel.Quit();

            excel = null;
            System.GC.Collect();
        }

    }
}
