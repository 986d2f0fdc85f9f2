/*
 * Checks the workbooks IBraveTec writes by reopening them with EPPlus and reading sheet names,
 * cells, styles, widths and formulas. One set of calls builds a report from header and row
 * strings. Another writes single cells and can add sheets to one workbook. Each test first sets
 * OpenAfterFileCreate to 0. Further tests cover text that is no number, which is stored as zero,
 * and the options reported through IObjectSafety.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using OfficeOpenXml;
using OfficeOpenXml.Style;
using Xunit;

namespace BraveTec
{
    public class WorkbookTests
    {
        // The library writes next to the program that hosts it.
        private static ExcelPackage Open(string name)
        {
            // Application.ExecutablePath belongs to the test host, so Open looks in that host's
            // folder.
            return new ExcelPackage(new FileInfo(Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), name)));
        }

        [Fact]
        public void ReportWritesHeadersRowsAndTotals()
        {
            IBraveTec xl = new BraveTec();
            xl.OpenAfterFileCreate = 0;
            xl.XlFile("Quarter.xlsx");
            xl.CompanyText("BraveTec Ltd");
            xl.Topheader("Quarter report");
            xl.Colheader("Item$Units$Amount");
            xl.ColumnWidth("20$8$12");
            xl.WriteRow("Pens$L~3$N~4.5$N");
            xl.WriteRow("Ink$L~2$N~10.25$N");
            xl.Total("2$3");
            xl.Finish();

            using (ExcelPackage p = Open("Quarter.xlsx"))
            {
                ExcelWorksheet ws = p.Workbook.Worksheets.Single();
                // The sheet takes the file name without extension in lower case: "Quarter.xlsx"
                // gives "quarter".
                Assert.Equal("quarter", ws.Name);
                // The company line and the title each merge across the three header columns on
                // rows 1 and 2.
                Assert.Equal(new[] { "A1:C1", "A2:C2" }, ws.MergedCells.ToArray());
                Assert.Equal("BraveTec Ltd", ws.Cells[1, 1].Value);
                Assert.Equal("Quarter report", ws.Cells[2, 1].Value);
                // Headers sit on row 3, so data starts on row 4: "Pens" on 4 and "Ink" on 5.
                Assert.Equal(new object[] { "Item", "Units", "Amount" }, new[] { ws.Cells[3, 1].Value, ws.Cells[3, 2].Value, ws.Cells[3, 3].Value });
                Assert.Equal(new[] { 20.0, 8.0, 12.0 }, new[] { ws.Column(1).Width, ws.Column(2).Width, ws.Column(3).Width });
                Assert.Equal("Ink", ws.Cells[5, 1].Value);
                Assert.Equal(ExcelHorizontalAlignment.Left, ws.Cells[5, 1].Style.HorizontalAlignment);
                Assert.Equal(10.25, ws.Cells[5, 3].Value);
                // The total row follows the last data row, so it is row 6, labelled "**Total" in
                // column A.
                Assert.Equal("**Total", ws.Cells[6, 1].Value);
                // Each column named in Total("2$3") gets a sum over data rows 4 to 5.
                Assert.Equal("sum(B4:B5)", ws.Cells[6, 2].Formula);
                // Computed values are present too: units 3 + 2 = 5, and amounts 4.5 + 10.25 =
                // 14.75.
                Assert.Equal(5.0, ws.Cells[6, 2].Value);
                Assert.Equal(14.75, ws.Cells[6, 3].Value);
            }

            // Without column headers the company line spans one column and the rows still follow.
            IBraveTec plain = new BraveTec();
            plain.OpenAfterFileCreate = 0;
            plain.XlFile("Plain.xlsx");
            plain.CompanyText("BraveTec Ltd");
            plain.WriteRow("Pens$L~3$N");
            plain.Total("2");
            plain.Finish();

            using (ExcelPackage p = Open("Plain.xlsx"))
            {
                ExcelWorksheet ws = p.Workbook.Worksheets.Single();
                Assert.Equal("BraveTec Ltd", ws.Cells[1, 1].Value);
                Assert.Equal("Pens", ws.Cells[2, 1].Value);
                // With no title or headers, Pens lands on row 2 under the company line, so the
                // total on row 3 sums B2:B2 only.
                Assert.Equal("sum(B2:B2)", ws.Cells[3, 2].Formula);
            }
        }

        [Fact]
        public void CellsTakeTheirDataTypeAndStyle()
        {
            IBraveTec xl = new BraveTec();
            xl.OpenAfterFileCreate = 0;
            xl.FileName = Path.GetDirectoryName(Application.ExecutablePath) + "\\Cells.xlsx";
            // InitComponent comes after FileName and before any WriteCell.
            xl.InitComponent();
            // Type codes as asserted below. N and R both format as "#0.00". Q gives an integer
            // with "#0". F stores the text as a formula. G drops the leading apostrophe and stores
            // 1.5 as "#0.000".
            xl.WriteCell(1, 1, "12.345", "N");
            xl.WriteCell(1, 2, "2.5", "R");
            xl.WriteCell(1, 3, "7", "Q");
            xl.WriteCell(1, 4, "A1*2", "F");
            xl.WriteCell(1, 5, "'1.5", "G");
            // StyleIndex 3 applies to later writes: the title is bold, 18 point, green FF008000
            // and left aligned.
            xl.StyleIndex = 3;
            xl.WriteCell(2, 1, "Title", "L");
            xl.SetColumnWidth(1, 30);
            xl.EndExcel();

            using (ExcelPackage p = Open("Cells.xlsx"))
            {
                ExcelWorksheet ws = p.Workbook.Worksheets.Single();
                Assert.Equal("cells", ws.Name);
                Assert.Equal(12.345, ws.Cells[1, 1].Value);
                Assert.Equal("#0.00", ws.Cells[1, 1].Style.Numberformat.Format);
                Assert.Equal("#0.00", ws.Cells[1, 2].Style.Numberformat.Format);
                // Convert.ToInt64 accepts the stored integer whatever numeric type it was written
                // as.
                Assert.Equal(7L, Convert.ToInt64(ws.Cells[1, 3].Value));
                Assert.Equal("#0", ws.Cells[1, 3].Style.Numberformat.Format);
                Assert.Equal("A1*2", ws.Cells[1, 4].Formula);
                Assert.Equal(1.5, ws.Cells[1, 5].Value);
                Assert.Equal("#0.000", ws.Cells[1, 5].Style.Numberformat.Format);
                ExcelRange title = ws.Cells[2, 1];
                Assert.Equal("Title", title.Value);
                Assert.True(title.Style.Font.Bold);
                Assert.Equal(18, title.Style.Font.Size);
                Assert.Equal("FF008000", title.Style.Font.Color.Rgb);
                Assert.Equal(ExcelHorizontalAlignment.Left, title.Style.HorizontalAlignment);
                Assert.Equal(30, ws.Column(1).Width);
            }
        }

        [Fact]
        public void SheetsAddUpInOneWorkbook()
        {
            // Twice: "A" starts the workbook anew, so an earlier run leaves no sheet behind.
            for (int run = 0; run < 2; run++)
            {
                IBraveTec xl = new BraveTec();
                xl.OpenAfterFileCreate = 0;
                // Given without a folder, the file is still read back through Open from the host's
                // folder.
                xl.FileName = "Sheets.xlsx";
                // "A" with InitComponent starts the workbook with sheet "First". WriteSheet keeps
                // it, then "C" adds "Second" before EndExcel saves both.
                xl.AddSheet = "A";
                xl.SheetName = "First";
                xl.InitComponent();
                xl.WriteCell(1, 1, "one", "L");
                xl.WriteSheet();
                xl.AddSheet = "C";
                xl.SheetName = "Second";
                xl.InitComponent();
                xl.WriteCell(1, 1, "two", "L");
                xl.EndExcel();
            }

            using (ExcelPackage p = Open("Sheets.xlsx"))
            {
                // Only two sheets in this order after two runs shows "A" did not keep sheets from
                // the previous run.
                Assert.Equal(new[] { "First", "Second" }, p.Workbook.Worksheets.Select(s => s.Name).ToArray());
                Assert.Equal("one", p.Workbook.Worksheets["First"].Cells[1, 1].Value);
                Assert.Equal("two", p.Workbook.Worksheets["Second"].Cells[1, 1].Value);
            }
        }

        [Fact]
        public void WhatIsNoNumberBecomesZero()
        {
            IBraveTec report = new BraveTec();
            report.OpenAfterFileCreate = 0;
            report.XlFile("NoNumber.xlsx");
            report.Colheader("Item$Amount");
            // "abc" sits under a numeric column code, so it is expected to come out as 0.
            report.WriteRow("Pens$L~abc$N");
            report.Finish();

            IBraveTec cells = new BraveTec();
            cells.OpenAfterFileCreate = 0;
            cells.FileName = "NoNumberCells.xlsx";
            cells.InitComponent();
            // Non-numeric text under the N, Q and G codes must each give zero, not text.
            cells.WriteCell(1, 1, "abc", "N");
            cells.WriteCell(1, 2, "abc", "Q");
            cells.WriteCell(1, 3, "'abc", "G");
            cells.EndExcel();

            using (ExcelPackage p = Open("NoNumber.xlsx"))
            {
                // Without a company line the headers fill row 1, so the row lands on row 2.
                Assert.Equal(0.0, p.Workbook.Worksheets.Single().Cells[2, 2].Value);
            }
            using (ExcelPackage p = Open("NoNumberCells.xlsx"))
            {
                ExcelWorksheet ws = p.Workbook.Worksheets.Single();
                Assert.Equal(0.0, ws.Cells[1, 1].Value);
                Assert.Equal(0L, Convert.ToInt64(ws.Cells[1, 2].Value));
                Assert.Equal(0.0, ws.Cells[1, 3].Value);
            }
        }

        [Fact]
        public void SafeForScriptingThroughIObjectSafety()
        {
            // The interface is found by name, and its GUID must match the COM IObjectSafety id.
            Type safety = typeof(BraveTec).GetInterface("IObjectSafety");
            Assert.Equal(new Guid("CB5BDC81-93C1-11CF-8F20-00805F2CD064"), safety.GUID);
            // Invoke copies the out parameters back into args, so args[1] and args[2] hold the
            // supported and enabled options. Both are expected to be 3, and the call itself
            // returns 0.
            object[] args = { Guid.Empty, 0, 0 };
            Assert.Equal(0, safety.GetMethod("GetInterfaceSafetyOptions").Invoke(new BraveTec(), args));
            Assert.Equal(3, args[1]);
            Assert.Equal(3, args[2]);
        }
    }
}
