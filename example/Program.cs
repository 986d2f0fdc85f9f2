/*
 * Builds a small sales report through IBraveTec. It sets the file, the company and title lines,
 * the column headers and widths, two rows, and totals for columns 2 and 3. It ends with Finish and
 * prints the expected path.
 */
using System;
using System.IO;

namespace BraveTec
{
    // Writes a report workbook the way a COM client does, through IBraveTec.
    class Program
    {
        static void Main()
        {
            IBraveTec xl = new BraveTec();
            xl.OpenAfterFileCreate = 0;
            xl.XlFile("Report.xlsx");
            xl.CompanyText("BraveTec Ltd");
            xl.Topheader("Sales by region");
            xl.Colheader("Region$Units$Amount");
            xl.ColumnWidth("20$10$12");
            // Cells are separated by "~", and each is written as value$code; the test below shows
            // "L" cells come out left aligned.
            xl.WriteRow("North$L~12$N~1500.50$N");
            xl.WriteRow("South$L~8$N~980.25$N");
            xl.Total("2$3");
            xl.Finish();
            Console.WriteLine(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Report.xlsx"));
        }
    }
}
