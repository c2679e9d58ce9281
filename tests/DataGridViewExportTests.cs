/*
 * Checks DataGridViewExport's file-name choosers, file export and printing. Each chooser call
 * blocks in a modal dialog, so ChooseInDialog must arm its timer first, and the timer's tick types
 * a name and confirms. Export output is read back from a temp file as tab-separated lines. Print
 * output is captured by redirecting Console.Out. Grid and Table hold the same two rows, so every
 * expected text is built from Table plus title and footer lines.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using SOLRINIX.Base;
using Xunit;

namespace SELROMEX.Tests
{
    public class DataGridViewExportTests
    {
        // 对话框显示后, 在"文件名"框中输入并按下确认按钮
        private static void ChooseInDialog(string fileName)
        {
            // The timer is armed before the blocking dialog call. A Windows Forms timer ticks on
            // the dialog's own message loop, every 300 ms until a form is open.
            Timer timer = new Timer { Interval = 300 };
            timer.Tick += (s, e) =>
            {
                // ToArray takes a snapshot because clicking the accept button closes the form
                // while the loop is still running.
                foreach (Form form in Application.OpenForms.Cast<Form>().ToArray())
                {
                    // The timer stops at the first open form, so one call confirms one dialog.
                    // With no form open it keeps ticking.
                    timer.Stop();
                    // The exact-type check skips ComboBox subclasses, and DropDown style picks the
                    // editable name box. First throws if the form has no such box.
                    form.Controls.OfType<ComboBox>().First(c => c.GetType() == typeof(ComboBox) && c.DropDownStyle == ComboBoxStyle.DropDown).Text = fileName;
                    ((Button)form.AcceptButton).PerformClick();
                }
            };
            timer.Start();
        }

        [Fact]
        public void SaveAndOpenFileNameKeepOnlyPathsWithADrive()
        {
            // The test expects a name with a letter and colon in front to come back as a rooted
            // path ending in that name. A plain name gives "".
            ChooseInDialog("C:grid.xls");
            string saved = DataGridViewExport.SaveFileName("grid");
            Assert.EndsWith("C:grid.xls", saved);
            Assert.True(Path.IsPathRooted(saved));

            ChooseInDialog("grid.xls");
            Assert.Equal("", DataGridViewExport.SaveFileName("grid"));

            // The file is written first so the open dialog can find it. Where "D:" is not a root,
            // Combine puts it under the current directory with the colon kept in its name.
            string existing = Path.Combine(Environment.CurrentDirectory, "D:open.xls");
            File.WriteAllText(existing, "");
            ChooseInDialog(existing);
            Assert.Equal(existing, DataGridViewExport.OpenFileName());

            string plain = Path.Combine(Environment.CurrentDirectory, "open.xls");
            File.WriteAllText(plain, "");
            ChooseInDialog(plain);
            Assert.Equal("", DataGridViewExport.OpenFileName());
        }

        private static readonly string[] Table = { "No\tEPC\tAntenna\tCount", "1\tE20034120123\t1\t3", "2\t300833B2DDD9\t2\t5" };

        private static DataGridView Grid()
        {
            // With no new-row placeholder, exports see exactly the two added rows, matching
            // Table's data lines.
            DataGridView grid = new DataGridView { AllowUserToAddRows = false, ColumnCount = 4 };
            grid.Columns[0].HeaderText = "No";
            grid.Columns[1].HeaderText = "EPC";
            grid.Columns[2].HeaderText = "Antenna";
            grid.Columns[3].HeaderText = "Count";
            grid.Rows.Add("1", "E20034120123", "1", "3");
            grid.Rows.Add("2", "300833B2DDD9", "2", "5");
            return grid;
        }

        // 保存后以 Process.Start 打开文件: 本机的 Mono 6.8 找到 xdg-open 却从不运行它, 只抛出 Win32Exception
        private static void ExportAndOpen(Action export)
        {
            // Record.Exception runs the export and returns what it threw. Anything but a
            // Win32Exception fails the test, with its text as the assertion message.
            Exception opening = Record.Exception(export);
            Assert.True(opening == null || opening is Win32Exception, Convert.ToString(opening));
        }

        [Fact]
        public void ExportAndExportNoTitleSaveTheGrid()
        {
            // A Guid name keeps runs apart. Both exports below reuse this file, and the second
            // check shows that ExportNoTitle replaces the content rather than appending to it.
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xls");
            ExportAndOpen(() => DataGridViewExport.Export(Grid(), "Cards", file, 1, "admin"));
            // With four columns the title line gets three trailing tabs. The second line holds the
            // operator and today's date as yyyy-M-d without leading zeros.
            string[] title = { "Cards\t\t\t", "    Operator: admin\t\t" + string.Format("Date: {0:yyyy'-'M'-'d}    \t", DateTime.Today) };
            Assert.Equal(title.Concat(Table), File.ReadAllLines(file));

            ExportAndOpen(() => DataGridViewExport.ExportNoTitle(Grid(), "Cards", file, 1));
            Assert.Equal(Table, File.ReadAllLines(file));
        }

        /// <summary>
        /// Expected footer text printed after each page, with the page number and the page total.
        /// </summary>
        private static string Footer(int page, int pages)
        {
            return string.Format("第   {0}   页，共   {1}   页 ", page, pages);
        }

        // 替身每页 50 行; 无标题时第二页顶端只重复表头
        [Fact]
        public void PrintAndPrintNoTitleShowTheGridInPages()
        {
            DataGridView many = Grid();
            // Rows 3 to 60 make 60 rows in all, enough for two pages.
            for (int i = 3; i <= 60; i++)
            {
                many.Rows.Add(i.ToString(), "", "", "");
            }
            // Console.Out is swapped for a StringWriter to catch the printed text. It is restored
            // in finally so a throwing print does not leave it redirected.
            TextWriter console = Console.Out;
            StringWriter printed = new StringWriter();
            Console.SetOut(printed);
            try
            {
                DataGridViewExport.Print(Grid(), "卡片", "", 0, "admin");
                DataGridViewExport.PrintNoTitle(many, "卡片", "", 0);
            }
            finally
            {
                Console.SetOut(console);
            }
            string[] title = { "卡片\t\t\t", "    操作员: admin\t\t" + string.Format("日期: {0:yyyy'年'M'月'd'日'}    \t", DateTime.Today) };
            // The 60 body lines are Table's two data lines, then 58 lines for rows 3..60, whose
            // empty cells leave three tabs each.
            string[] rows = Table.Skip(1).Concat(Enumerable.Range(3, 58).Select(i => i + "\t\t\t")).ToArray();
            // Page one holds the header and 49 rows, and page two holds the header again and the
            // last 11 rows. RemoveEmptyEntries below drops blank lines.
            string[] expected = title.Concat(Table).Concat(new[] { Footer(1, 1), Table[0] }).Concat(rows.Take(49))
                .Concat(new[] { Footer(1, 2), Table[0] }).Concat(rows.Skip(49)).Concat(new[] { Footer(2, 2) }).ToArray();
            Assert.Equal(expected, printed.ToString().Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries));
        }
    }
}
