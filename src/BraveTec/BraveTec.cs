/*
 * Builds Excel workbooks with EPPlus and sends plain-text mail over SMTP, exposed to COM clients
 * through a ProgId, and also provides a small loopback HTTP listener. A caller first sets
 * FileName, SheetName, AddSheet and OpenAfterFileCreate, then calls InitComponent or XlFile to
 * create the package and worksheet. After that it can queue single cells with WriteCell and flush
 * them with WriteSheet or EndExcel. It can instead collect report text with CompanyText,
 * Topheader, Colheader, ColumnWidth, WriteRow and Total and lay it all out in one pass with
 * Finish. Every writing method shares the newFile, package and worksheet fields, so none of them
 * can run before an init call. SendMail stands apart and takes its server settings from one
 * dollar-separated string, while AsyncServer echoes each request's URL and raises an event with
 * it.
 */
using System;
using System.Collections.Generic; 
using System.Linq;
using System.Text;
using OfficeOpenXml;
using OfficeOpenXml.Style;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using System.Net;
using System.Threading;
using System.Net.Mail;

namespace BraveTec
{
    /// <summary>
    /// COM-visible class with a fixed class id, registered under the ProgId "BraveTec"; it
    /// implements IObjectSafety so that hosts can query its scripting flags.
    /// </summary>
    [ClassInterface(ClassInterfaceType.None)]
    [ComDefaultInterface(typeof(IBraveTec))]
    [ComVisible(true)]
    [Guid("76A5E5C1-0C7E-4E33-A1E5-3BA426BF5D8A")]
    [ProgId("BraveTec")]
    public class BraveTec : IBraveTec, IObjectSafety
    {
        public string AttachmentFile { get; set; }
        public string ResponceText { get; set; }
        
        
        // Test Mail Send Options//
        private const int Timeout = 3 * 60000; // Minutes for Test Timeout
        
        /// <summary>
        /// Both are rebuilt on every SendMail call, and smtp is set back to null in that method's
        /// finally block.
        /// </summary>
        MailMessage message;
        SmtpClient smtp;
        /// <summary>
        /// SMTP settings parsed from SendMail's para string; they are overwritten on each call.
        /// </summary>
        private string _host;
        private int _port;
        private string _user;
        private string _pass;
        private bool _ssl;
        private string _Sender;
        /// <summary>
        /// newFile, package and worksheet are set only by InitComponent or XlFile and are read by
        /// every writing, sizing and saving method.
        /// </summary>
        private FileInfo newFile;
        private ExcelPackage package;
        private ExcelWorksheet worksheet;
        /// <summary>
        /// Report parts are created lazily on the first add and painted only by GetPaintHeader
        /// during Finish; they are never cleared, so a second Finish paints earlier entries again.
        /// </summary>
        private List<string> Company;
        private List<string> TopHeader;
        private List<string> ColHeader;
        private List<string> ColWidth;
        private List<string> Body;
        private List<string> Totals;
        /// <summary>
        /// Cells queued by WriteCell; lWritecell writes the whole list on each flush, so every
        /// WriteSheet or EndExcel call rewrites all cells queued so far.
        /// </summary>
        private List<CellsData> sData;
        /// <summary>
        /// noc is the column count that GetPaintHeader uses as the right edge of merged title rows.
        /// </summary>
        private int noc = 0, nohr = 0;
        /// <summary>
        /// The default name has no backslash, so InitComponent places it beside the executable.
        /// </summary>
        private string _FileName = "Book1.xlsx";
        /// <summary>
        /// An empty value makes the init methods name the sheet after the file.
        /// </summary>
        private string _SheetName = "";
        /// <summary>
        /// Any nonzero value makes EndExcel and Finish open the saved file through the shell.
        /// </summary>
        private int _OpenAfterFileCreate = 1;
        /// <summary>
        /// Mode "N" or "A" deletes an existing file in InitComponent; any other value keeps the
        /// file and adds a sheet to it. Only "A" prevents opening after save. Comparisons use
        /// ToUpper, so lower case works too.
        /// </summary>
        private string _AddSheet = "N";
        /// <summary>
        /// WriteCell copies this value into each queued cell, so a change affects only cells queued
        /// afterwards.
        /// </summary>
        private int _StyleIndex = 0;
        public string AddSheet
        {
            get
            {
                return _AddSheet;
            }
            set
            {
                if (_AddSheet == value)
                    return;

                _AddSheet = value;
            }
        }
        public string SheetName
        {
            get
            {
                return _SheetName;
            }
            set
            {
                if (_SheetName == value)
                    return;

                _SheetName = value;
            }
        }
        public string FileName
        {
            get
            {
                return _FileName;
            }
            set
            {
                if (_FileName == value)
                    return;

                _FileName = value;
            }
        }
        public int StyleIndex
        {
            get
            {
                return _StyleIndex;
            }
            set
            {
                _StyleIndex = value;
            }
        }
        public int OpenAfterFileCreate
        {
            get
            {
                return _OpenAfterFileCreate;
            }
            set
            {
                _OpenAfterFileCreate = value;
            }
        }

        /// <summary>
        /// para must hold six '$'-separated fields: host, sender address, port, user, password, and
        /// an SSL flag. Fewer fields throw IndexOutOfRangeException, which the outer catch shows in
        /// a message box. An empty para returns without doing anything.
        /// </summary>
        public void SendMail(string para, string ToEmails, string subject, string strBody, string Fileattach)
        {
            if (para != string.Empty)
            {
                try
                {
                    string[] values = para.Split('$');
                    _host = values[0].Trim();
                    _Sender = values[1].Trim();
                    // A non-numeric port throws FormatException here, and no mail is built.
                    _port = int.Parse(values[2].Trim());
                    _user = values[3].Trim();
                    _pass = values[4].Trim();
                    // Only an exact "Y" after trimming enables SSL; "y" or "Yes" count as false.
                    if (values[5].Trim() == "Y")
                    {
                        _ssl = true;
                    }
                    else
                    {
                        _ssl = false;
                    }
                    // An empty recipient string skips sending and shows no message.
                    if (ToEmails != string.Empty)
                    {
                        message = new System.Net.Mail.MailMessage();
                        char separator = ',';
                        // MailAddressCollection.Add accepts a comma-separated list, so when any
                        // ';' is present every ';' is turned into ','. For example, two addresses
                        // joined by ';' become the same two joined by ','.
                        if (ToEmails.Contains<char>(';'))
                        {
                            separator = ';';
                        }
                        message.To.Add(ToEmails.Replace(separator, ','));
                        smtp = new System.Net.Mail.SmtpClient(_host, _port);
                        System.Net.Mail.Attachment att = null;
                        message.IsBodyHtml = false;
                        message.Body = strBody;
                        message.Subject = subject;
                        message.From = new System.Net.Mail.MailAddress(_Sender);

                        // A missing or nonexistent attachment path is skipped silently, and the
                        // mail goes out without it.
                        if (!string.IsNullOrEmpty(Fileattach))
                        {
                            if (System.IO.File.Exists(Fileattach))
                            {
                                att = new System.Net.Mail.Attachment(Fileattach);
                                message.Attachments.Add(att);
                            }
                        }

                        // Credentials and EnableSsl are applied only when both user and password
                        // are non-empty; otherwise the client keeps its defaults and the SSL flag
                        // has no effect.
                        if (_user.Length > 0 && _pass.Length > 0)
                        {
                            smtp.UseDefaultCredentials = false;
                            smtp.Credentials = new System.Net.NetworkCredential(_user, _pass);
                            smtp.Port = _port;
                            smtp.EnableSsl = _ssl;
                        }
                        // Send errors are shown in a message box rather than thrown, so a COM
                        // caller receives no error.
                        try
                        {
                            smtp.Send(message);
                        }
                        catch (Exception ex)
                        {
                            System.Windows.Forms.MessageBox.Show("send ->" + ex.Message + " " + ex.Source + " " + ex.StackTrace);
                        }
                    }

                }
                catch (Exception ex)
                {
                    System.Windows.Forms.MessageBox.Show(" outer -> " + ex.Message + " " + ex.Source + " " + ex.StackTrace);
                }
                finally
                {
                    smtp = null;
                }
            }
        }
        /// <summary>
        /// Picks the target folder first. If FileName contains a backslash and its directory
        /// exists, that directory is used; otherwise the executable's folder is used. For example,
        /// "Out\\sales.xlsx" with no Out folder is written as sales.xlsx next to the executable.
        /// Only the file-name part of FileName is kept.
        /// </summary>
        public void InitComponent()
        {
            DirectoryInfo currentDir;
            if (FileName.Contains("\\"))
            {
                try
                {
                    if (System.IO.Directory.Exists(System.IO.Path.GetDirectoryName(_FileName)))
                    {
                        currentDir = new DirectoryInfo(System.IO.Path.GetDirectoryName(_FileName));
                    }
                    else
                    {
                        currentDir = new DirectoryInfo(System.IO.Path.GetDirectoryName(Application.ExecutablePath));
                    }
                }
                catch (Exception)
                {
                    currentDir = new DirectoryInfo(System.IO.Path.GetDirectoryName(Application.ExecutablePath));
                }
            }
            else
            {
                currentDir = new DirectoryInfo(System.IO.Path.GetDirectoryName(Application.ExecutablePath));
            }
            try
            {
                // An empty FileName leaves package and worksheet unset.
                if (FileName != string.Empty)
                {
                    newFile = new FileInfo(currentDir.FullName + "\\" + System.IO.Path.GetFileName(FileName));
                    if (newFile.Exists)
                    {
                        try
                        {
                            // In modes N and A the old file is removed so the workbook starts
                            // empty; other modes open the existing workbook and add a new sheet to
                            // it.
                            if (_AddSheet.ToUpper() == "N" || _AddSheet.ToUpper() == "A")
                            {
                                newFile.Delete();
                            }
                        }
                        catch (Exception ex)
                        {
                            // Rethrowing sends a failed delete, such as a file held open by Excel,
                            // to the IOException handler below.
                            throw ex;
                        }
                    }

                    package = new ExcelPackage(newFile);

                    if (SheetName == "")
                    {
                        // The name is lowercased before ".xlsx" is removed, so "Sales.XLSX" gives
                        // a sheet named "sales".
                        worksheet = package.Workbook.Worksheets.Add(System.IO.Path.GetFileName(FileName).ToLower().Replace(".xlsx", ""));
                    }
                    else
                    {
                        worksheet = package.Workbook.Worksheets.Add(SheetName);
                    }
                }
            }
            catch (IOException)
            {
                // Any IOException is reported as an already-open file; init stops, and package or
                // worksheet may stay unset.
                MessageBox.Show("File Already Open", "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);

            }

        }
        /// <summary>
        /// Writes the queued cells in the order they were added. Dtype picks how the value is
        /// stored, and Styleind picks font and alignment. An exception on one cell is logged to the
        /// console and the loop moves on to the next cell.
        /// </summary>
        private void lWritecell()
        {
            if (sData != null && sData.Count > 0)
            {
                int r = 0, c = 0, sid = 0;
                string l_value = string.Empty;
                string l_dtype = string.Empty;
                foreach (CellsData cdata in sData)
                {
                    r = cdata.Row;
                    c = cdata.Col;
                    sid = cdata.Styleind;
                    l_value = cdata.value;
                    l_dtype = cdata.Dtype;

                    try
                    {
                        // N and R parse with the current culture: "12.5" is stored as 12.5 and
                        // shown as 12.50, and "abc" becomes 0 and is shown as 0.00.
                        if (l_dtype == "N" || l_dtype == "R")
                        {
                            double nValue;

                            if (!double.TryParse(l_value, out nValue))
                            {
                                nValue = 0;
                            }
                            worksheet.Cells[r, c].Value = nValue;
                            worksheet.Cells[r, c].Style.Numberformat.Format = "#0.00";
                        }
                        else if (l_dtype == "Q")
                        {
                            long qValue;
                            // Q needs an integer string, so "3.7" fails to parse and is stored as
                            // 0.
                            if (!long.TryParse(l_value, out qValue))
                            {
                                qValue = 0;
                            }
                            worksheet.Cells[r, c].Value = qValue;
                            worksheet.Cells[r, c].Style.Numberformat.Format = "#0";
                        }
                        else if (l_dtype == "F")
                        {
                            if (l_value != string.Empty)
                            {
                                worksheet.Cells[r, c].Formula = l_value;
                            }
                        }
                        else if (l_dtype == "G")
                        {
                            double nValue;

                            // G removes apostrophes first, so "'1.2345" becomes 1.2345 and is
                            // shown as 1.235 with three decimals.
                            if (!double.TryParse(l_value.Replace("'", ""), out nValue))
                            {
                                nValue = 0;
                            }
                            worksheet.Cells[r, c].Value = nValue;
                            worksheet.Cells[r, c].Style.Numberformat.Format = "#0.000";
                        }
                        else
                        {
                            // Empty text leaves the cell untouched, so a value already in an
                            // existing sheet is kept.
                            if (l_value != string.Empty)
                            {
                                worksheet.Cells[r, c].Value = l_value;
                            }
                        }
                        // Style 1, 2 and 6 are bold; 3 is bold, 18 pt and green, and 4 is bold, 12
                        // pt and green, matching the title rows in GetPaintHeader; 5 is bold and
                        // blue. Style 7, 8 and any other value set alignment only. In every
                        // branch, "L" aligns left and all other types align right.
                        if (sid == 1)
                        {
                            worksheet.Cells[r, c].Style.Font.Bold = true;
                            if (l_dtype == "L")
                            {
                                worksheet.Cells[r, c].Style.HorizontalAlignment = ExcelHorizontalAlignment.Left;
                            }
                            else
                            {
                                worksheet.Cells[r, c].Style.HorizontalAlignment = ExcelHorizontalAlignment.Right;
                            }
                        }
                        else if (sid == 2)
                        {
                            worksheet.Cells[r, c].Style.Font.Bold = true;
                            if (l_dtype == "L")
                            {
                                worksheet.Cells[r, c].Style.HorizontalAlignment = ExcelHorizontalAlignment.Left;
                            }
                            else
                            {
                                worksheet.Cells[r, c].Style.HorizontalAlignment = ExcelHorizontalAlignment.Right;
                            }
                        }
                        else if (sid == 3)
                        {
                            if (l_dtype == "L")
                            {
                                worksheet.Cells[r, c].Style.HorizontalAlignment = ExcelHorizontalAlignment.Left;
                            }
                            else
                            {
                                worksheet.Cells[r, c].Style.HorizontalAlignment = ExcelHorizontalAlignment.Right;
                            }
                            worksheet.Cells[r, c].Style.Font.Bold = true;
                            worksheet.Cells[r, c].Style.Font.Size = 18;
                            worksheet.Cells[r, c].Style.Font.Color.SetColor(Color.Green);
                        }
                        else if (sid == 4)
                        {
                            if (l_dtype == "L")
                            {
                                worksheet.Cells[r, c].Style.HorizontalAlignment = ExcelHorizontalAlignment.Left;
                            }
                            else
                            {
                                worksheet.Cells[r, c].Style.HorizontalAlignment = ExcelHorizontalAlignment.Right;
                            }
                            worksheet.Cells[r, c].Style.Font.Bold = true;
                            worksheet.Cells[r, c].Style.Font.Size = 12;
                            worksheet.Cells[r, c].Style.Font.Color.SetColor(Color.Green);
                        }
                        else if (sid == 5)
                        {
                            if (l_dtype == "L")
                            {
                                worksheet.Cells[r, c].Style.HorizontalAlignment = ExcelHorizontalAlignment.Left;
                            }
                            else
                            {
                                worksheet.Cells[r, c].Style.HorizontalAlignment = ExcelHorizontalAlignment.Right;
                            }
                            worksheet.Cells[r, c].Style.Font.Bold = true;
                            worksheet.Cells[r, c].Style.Font.Color.SetColor(Color.Blue);
                        }
                        else if (sid == 6)
                        {
                            worksheet.Cells[r, c].Style.Font.Bold = true;

                            if (l_dtype == "L")
                            {
                                worksheet.Cells[r, c].Style.HorizontalAlignment = ExcelHorizontalAlignment.Left;
                            }
                            else
                            {
                                worksheet.Cells[r, c].Style.HorizontalAlignment = ExcelHorizontalAlignment.Right;
                            }
                        }
                        else if (sid == 7)
                        {
                            if (l_dtype == "L")
                            {
                                worksheet.Cells[r, c].Style.HorizontalAlignment = ExcelHorizontalAlignment.Left;
                            }
                            else
                            {
                                worksheet.Cells[r, c].Style.HorizontalAlignment = ExcelHorizontalAlignment.Right;
                            }
                        }
                        else if (sid == 8)
                        {
                            if (l_dtype == "L")
                            {
                                worksheet.Cells[r, c].Style.HorizontalAlignment = ExcelHorizontalAlignment.Left;
                            }
                            else
                            {
                                worksheet.Cells[r, c].Style.HorizontalAlignment = ExcelHorizontalAlignment.Right;
                            }
                        }
                        else
                        {
                            if (l_dtype == "L")
                            {
                                worksheet.Cells[r, c].Style.HorizontalAlignment = ExcelHorizontalAlignment.Left;
                            }
                            else
                            {
                                worksheet.Cells[r, c].Style.HorizontalAlignment = ExcelHorizontalAlignment.Right;
                            }
                        }

                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine(ex.Message);
                    }

                }
            }
        }
        public void WriteRowEx(string row)
        {
           
        }
        /// <summary>
        /// Only queues the cell; the worksheet is untouched until WriteSheet or EndExcel. EPPlus
        /// indexes rows and columns from 1, so a 0 fails at flush time and is only logged to the
        /// console.
        /// </summary>
        public void WriteCell(int r, int c, string cellText, string dataType)
        {
            if (sData == null)
            {
                sData = new List<CellsData>();
            }
            CellsData cdata = new CellsData();
            try
            {
                cdata.Row = r;
                cdata.Col = c;
                cdata.value = cellText;
                cdata.Dtype = dataType;
                cdata.Styleind = StyleIndex;
                sData.Add(cdata);
            }
            catch(Exception ex)
            {
                Console.WriteLine(ex);
            }
        }
        /// <summary>
        /// Flushes the queued cells, saves, and may open the file. Errors, including a missing
        /// package, go to the console only.
        /// </summary>
        public void EndExcel()
        {
            try
            {
                lWritecell();
                package.SaveAs(newFile);
                // This test passes for every mode except "A": "N" and "C" open the file, and "A"
                // never does.
                if (_AddSheet.ToUpper() != "A" || _AddSheet.ToUpper() == "C")
                {
                    if (OpenAfterFileCreate != 0)
                    {
                        System.Diagnostics.Process.Start(newFile.FullName);
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }
        }
        /// <summary>
        /// Same flush and save as EndExcel, but the file is never opened, which lets a caller save
        /// partway through and keep writing.
        /// </summary>
        public void WriteSheet()
        {
            try
            {
                lWritecell();

                package.SaveAs(newFile);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }
        }
        /// <summary>
        /// Writes straight to the worksheet without queuing, so it needs a prior init call; ColID
        /// starts at 1.
        /// </summary>
        public void SetColumnWidth(int ColID, int nWidth)
        {
            try
            {
                worksheet.Column(ColID).Width = nWidth;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }
        /// <summary>
        /// Another way to initialise, always using the executable's folder. It deletes an existing
        /// file whatever AddSheet says, and it does not catch errors from creating the package.
        /// </summary>
        public void XlFile(string Filename)
        {
            DirectoryInfo currentDir = new DirectoryInfo(System.IO.Path.GetDirectoryName(Application.ExecutablePath));
            newFile = new FileInfo(currentDir.FullName + "\\" + Filename);
            if (newFile.Exists)
            {
                try
                {
                    newFile.Delete();
                    // A fresh FileInfo is created so its cached state no longer reports the
                    // deleted file.
                    newFile = new FileInfo(currentDir.FullName + "\\" + Filename);
                }
                catch (Exception ex)
                {
                    // A failed delete is appended to a fixed log file, and execution continues
                    // with the existing file.
                    File.AppendAllText("d:\\text.txt", ex.Message);
                }
            }
            package = new ExcelPackage(newFile);
            if (SheetName == "")
            {
                worksheet = package.Workbook.Worksheets.Add(Filename.ToLower().Replace(".xlsx", ""));
            }
            else
            {
                worksheet = package.Workbook.Worksheets.Add(SheetName);
            }
        }
        /// <summary>
        /// Each call adds one merged title row at the top of the report.
        /// </summary>
        public void CompanyText(string cName)
        {
            if (Company == null)
            {
                Company = new List<string>();
            }
            Company.Add(cName);
        }
        public void Topheader(string header)
        {
            if (TopHeader == null)
            {
                TopHeader = new List<string>();
            }
            TopHeader.Add(header);
        }
        /// <summary>
        /// Each call becomes one header row, and the first call also sets the report's column
        /// count.
        /// </summary>
        public void Colheader(string colheader) // $ sign will be used to split into diferent columns
        {
            if (ColHeader == null)
            {
                ColHeader = new List<string>();
            }
            ColHeader.Add(colheader);
        }
        /// <summary>
        /// Widths are numbered across calls, so "10$20" followed by "15" sets columns 1, 2 and 3.
        /// </summary>
        public void ColumnWidth(string width)  // $ sign will be used to split into diferent columns
        {
            if (ColWidth == null)
            {
                ColWidth = new List<string>();
            }
            ColWidth.Add(width);
        }
        /// <summary>
        /// Paints the report from row 1 downward: company rows, top header rows, column header
        /// rows, body rows, then one total row. Each section starts on the row after the previous
        /// one, and r carries that position. Errors in single cells are logged and skipped, and any
        /// other error aborts the rest of the painting.
        /// </summary>
        private void GetPaintHeader()
        {
            try
            {
                // With a first header of "Name$Qty$Amount", noc is 3, so title rows merge columns
                // A to C; with no headers they span a single column.
                noc = ColHeader == null ? 1 : ColHeader.First().Split('$').Length;
                int r = 1;
                int c = 1;
                int st = 0;
                if (Company != null && Company.Count > 0)
                {
                    foreach (string cname in Company)
                    {
                        try
                        {
                            worksheet.Cells[r, c, r, noc].Value = cname;
                            worksheet.Cells[r, c, r, noc].Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;
                            worksheet.Cells[r, c, r, noc].Style.VerticalAlignment = ExcelVerticalAlignment.Center;
                            worksheet.Cells[r, c, r, noc].Style.Font.Bold = true;
                            worksheet.Cells[r, c, r, noc].Style.Font.Size = 18;
                            worksheet.Cells[r, c, r, noc].Style.Font.Color.SetColor(Color.Green);
                            worksheet.Cells[r, c, r, noc].Merge = true;
                            r = r + 1;
                        }
                        catch (Exception ex)
                        {
                            Console.WriteLine(ex.Message);
                        }

                    }
                }
                if (TopHeader != null && TopHeader.Count > 0)
                {
                    foreach (string cname in TopHeader)
                    {
                        try
                        {
                            worksheet.Cells[r, c, r, noc].Value = cname;
                            worksheet.Cells[r, c, r, noc].Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;
                            worksheet.Cells[r, c, r, noc].Style.VerticalAlignment = ExcelVerticalAlignment.Center;
                            worksheet.Cells[r, c, r, noc].Style.Font.Bold = true;
                            worksheet.Cells[r, c, r, noc].Style.Font.Size = 12;

                            worksheet.Cells[r, c, r, noc].Style.Font.Color.SetColor(Color.Green);
                            worksheet.Cells[r, c, r, noc].Merge = true;
                            r = r + 1;
                        }
                        catch (Exception ex)
                        {
                            Console.WriteLine(ex.Message);
                        }
                    }
                }
                if (ColHeader != null && ColHeader.Count > 0)
                {
                    foreach (string chdr in ColHeader)
                    {
                        foreach (string chdrs in chdr.Split('$'))
                        {
                            try
                            {
                                worksheet.Cells[r, c].Value = chdrs;
                                worksheet.Cells[r, c].Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;
                                worksheet.Cells[r, c].Style.VerticalAlignment = ExcelVerticalAlignment.Center;
                                worksheet.Cells[r, c].Style.Font.Bold = true;
                                worksheet.Cells[r, c].Style.Font.Color.SetColor(Color.Blue);
                                c = c + 1;
                            }
                            catch (Exception ex)
                            {
                                Console.WriteLine(ex.Message);
                            }
                        }
                        c = 1;
                        r = r + 1;
                    }
                }
                // Widths are applied by column number only, separate from the row cursor.
                c = 1;
                if (ColWidth != null && ColWidth.Count > 0)
                {
                    foreach (string cwidth in ColWidth)
                    {
                        foreach (string cw in cwidth.Split('$'))
                        {
                            try
                            {
                                // A non-numeric width throws before c++ runs, so later widths
                                // shift left one column: "10$x$20" sets column 1 to 10 and column
                                // 2 to 20.
                                worksheet.Column(c).Width = Convert.ToDouble(cw);
                                c++;
                            }
                            catch (Exception ex)
                            {
                                Console.WriteLine(ex.Message);
                            }
                        }
                    }
                }
                string[] str;
                double Tvalue;
                // st remembers the first body row so the total formulas know where their ranges
                // start.
                st = r;
                if (Body != null && Body.Count > 0)
                {
                    foreach (string rbody in Body)
                    {
                        c = 1;

                        // Cells are separated by '~', and each cell is "value$type". For example,
                        // "Apple$L~12.5$N" puts left-aligned text in column A and 12.50,
                        // right-aligned, in column B.
                        foreach (string bcell in rbody.Split('~'))
                        {
                            str = bcell.Split('$');
                            try
                            {
                                if (str != null && str.Length > 0)
                                {
                                    // A cell without '$' has no str[1], so it throws and is logged
                                    // before c++ runs; the next cell then takes its column.
                                    if (str[1] == "L")
                                    {
                                        worksheet.Cells[r, c].Value = str[0];
                                        worksheet.Cells[r, c].Style.HorizontalAlignment = ExcelHorizontalAlignment.Left;
                                    }
                                    else
                                    {
                                        Tvalue = 0;

                                        if (double.TryParse(str[0], out Tvalue))
                                        {
                                            worksheet.Cells[r, c].Value = Tvalue;
                                        }
                                        else
                                        {
                                            // Values that do not parse are written as 0.
                                            worksheet.Cells[r, c].Value = 0.00;
                                        }
                                        worksheet.Cells[r, c].Style.HorizontalAlignment = ExcelHorizontalAlignment.Right;
                                        worksheet.Cells[r, c].Style.Numberformat.Format = "#0.00";

                                    }
                                    c++;
                                }
                            }
                            catch (Exception ex)
                            {
                                Console.WriteLine(ex.Message);
                            }
                        }
                        r = r + 1;
                    }
                }
                // Only the first Total entry is read. Column 1 gets the "**Total" label, and each
                // listed column gets a SUM over the body rows. With body rows 5 to 9 and "3$4",
                // C10 becomes sum(C5:C9) and D10 becomes sum(D5:D9).
                if (Totals != null && Totals.Count > 0)
                {
                    string[] tchar = Totals.First().Split('$');
                    worksheet.Cells[r, 1].Value = "**Total";
                    worksheet.Cells[r, 1].Style.HorizontalAlignment = ExcelHorizontalAlignment.Left;
                    worksheet.Cells[r, 1].Style.Font.Bold = true;
                    worksheet.Cells[r, 1].Style.Font.Color.SetColor(Color.Black);
                    foreach (string t in tchar)
                    {
                        try
                        {
                            if (t != null)
                            {
                                worksheet.Cells[r, Convert.ToInt32(t)].Style.Font.Bold = true;
                                worksheet.Cells[r, Convert.ToInt32(t)].Style.Font.Color.SetColor(Color.Black);
                                worksheet.Cells[r, Convert.ToInt32(t)].Style.HorizontalAlignment = ExcelHorizontalAlignment.Right;
                                worksheet.Cells[r, Convert.ToInt32(t)].Style.Numberformat.Format = "#0.00";
                                worksheet.Cells[r, Convert.ToInt32(t)].Formula = "sum(" + worksheet.Cells[st, Convert.ToInt32(t)].Address + ":" + worksheet.Cells[r - 1, Convert.ToInt32(t)].Address + ")";
                            }
                        }
                        catch (Exception ex)
                        {
                            Console.WriteLine(ex.Message);
                        }
                    }
                    r = r + 1;
 
                    // Calculate evaluates the new SUM formulas so their values are stored in the
                    // saved file.
                    worksheet.Calculate();

                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }
        /// <summary>
        /// Rows are buffered here and painted in the order they were added when Finish runs.
        /// </summary>
        public void WriteRow(string row) // ~ separates the columns, $ separates a value from its type (L for text, anything else for a number)
        {
            if (Body == null)
            {
                Body = new List<string>();
            }
            Body.Add(row);
        }
        /// <summary>
        /// Only the first call's value is used when the report is painted.
        /// </summary>
        public void Total(string total) // Column numbers separated by $ sign
        {
            if (Totals == null)
            {
                Totals = new List<string>();
            }
            Totals.Add(total);
        }
        /// <summary>
        /// Paints the buffered report, saves, and opens the file unless the mode is "A". It does
        /// not flush cells queued by WriteCell, and SaveAs is outside any try, so a missing package
        /// throws to the caller.
        /// </summary>
        public void Finish()
        {
            GetPaintHeader();
            package.SaveAs(newFile);
            if (_AddSheet.ToUpper() != "A" || _AddSheet.ToUpper() == "C")
            {
                if (OpenAfterFileCreate != 0)
                {
                    System.Diagnostics.Process.Start(newFile.FullName);
                }
            }
        }
        #region Unsafe COM
        /// <summary>
        /// Flag values of the COM IObjectSafety interface, combined bitwise.
        /// </summary>
        public enum ObjectSafetyOptions
        {
            INTERFACESAFE_FOR_UNTRUSTED_CALLER = 0x00000001,
            INTERFACESAFE_FOR_UNTRUSTED_DATA = 0x00000002,
            INTERFACE_USES_DISPEX = 0x00000004,
            INTERFACE_USES_SECURITY_MANAGER = 0x00000008,
        }

        /// <summary>
        /// For any interface id, reports the untrusted-caller and untrusted-data flags (value 3) as
        /// both supported and enabled, and returns 0 for success.
        /// </summary>
        public int GetInterfaceSafetyOptions(
            ref Guid riid,
            out int pdwSupportedOptions,
            out int pdwEnabledOptions)
        {
            ObjectSafetyOptions Options =
                ObjectSafetyOptions.INTERFACESAFE_FOR_UNTRUSTED_CALLER |
                ObjectSafetyOptions.INTERFACESAFE_FOR_UNTRUSTED_DATA;
            pdwSupportedOptions = (int)Options;
            pdwEnabledOptions = (int)Options;
            return 0;
        }

        /// <summary>
        /// Accepts any requested options without storing them and returns 0.
        /// </summary>
        public int SetInterfaceSafetyOptions(
            ref Guid riid,
            int dwOptionSetMask,
            int dwEnabledOptions)
        {
            return 0;
        }
        #endregion
        #region X509

        /// <summary>
        /// Opens the current user's personal store read-only, keeps only certificates valid at this
        /// moment, and shows a selection dialog. It returns the chosen certificate, or null if
        /// nothing is picked. OpenExistingOnly makes Open throw when the store does not exist.
        /// </summary>
        public static X509Certificate2 GetCertificate()
        {
            X509Store store = new X509Store("MY", StoreLocation.CurrentUser);
            store.Open(OpenFlags.ReadOnly | OpenFlags.OpenExistingOnly);
            X509Certificate2Collection collection = store.Certificates;
            X509Certificate2Collection fcollection = collection.Find(X509FindType.FindByTimeValid, DateTime.Now, false);
            X509Certificate2Collection scollection = X509Certificate2UI.SelectFromCollection(fcollection, "Certificate Select", "Select a certificate from the following list to get information on that certificate", X509SelectionFlag.SingleSelection);
            store.Close();
            if (scollection.Count == 1)
            {
                return scollection[0];
            }
            else
            {
                return null;
            }
        }

        #endregion
    }
    /// <summary>
    /// One cell queued by WriteCell for lWritecell to write later.
    /// </summary>
    public class CellsData
    {
        public int Row { get; set; }
        public int Col { get; set; }
        public string value { get; set; }
        public string Dtype { get; set; }
        public int Styleind { get; set; }
        /// <summary>
        /// Joins the fields with '~': row 2, column 3, value "5", type N and style 1 give
        /// "2~3~5~N~1".
        /// </summary>
        public string DATAS
        {
            get
            {
                return Row.ToString() + "~" + Col.ToString() + "~" + value + "~" + Dtype + "~" + Styleind.ToString();
            }
        }

    }
    public class AsyncServer
    {
        public event httpeventhandler httpe;
        /// <summary>
        /// Raises httpe with a null sender, and only when at least one handler is attached.
        /// </summary>
        public virtual void Onhttpe(httpevent e)
        {
            if (httpe != null)
            {
                httpe(null, e);
            }
        }
        public AsyncServer()
        {
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://localhost:8081/");
            listener.Prefixes.Add("http://127.0.0.1:8081/");
            listener.Start();
            new Thread(() =>
            {
                while (true)
                {
                    try
                    {
                        HttpListenerContext context = listener.GetContext();
                        // The lambda captures context, and HandleRequest receives it as its state
                        // object; exceptions in the accept loop are swallowed so the loop
                        // continues.
                        ThreadPool.QueueUserWorkItem(o => HandleRequest(context));
                    }
                    catch (Exception) { }
                }
            }).Start();
        }
        /// <summary>
        /// Replies 200 with the HTML-encoded raw URL inside a minimal page; "/a?b=&lt;x&gt;" is
        /// returned as "/a?b=&amp;lt;x&amp;gt;". The event carries the unencoded URL and fires
        /// before the stream is closed, so handlers run before the response completes.
        /// </summary>
        private void HandleRequest(Object state)
        {
            try
            {
                HttpListenerContext context = (HttpListenerContext)state;
                context.Response.StatusCode = 200;
                context.Response.SendChunked = true;
                string rstr = context.Request.RawUrl;
                byte[] buf = System.Text.Encoding.UTF8.GetBytes("<HTML><BODY>" + WebUtility.HtmlEncode(rstr) + "</BODY></HTML>");
                context.Response.ContentLength64 = buf.Length;
                System.IO.Stream st = context.Response.OutputStream;
                st.Write(buf, 0, buf.Length);
                Onhttpe(new httpevent(rstr));
                st.Close();
            }
            catch (Exception) { }
        }
    }
    /// <summary>
    /// Carries the raw request URL passed to AsyncServer's event handlers.
    /// </summary>
    public class httpevent : EventArgs
    {
        public httpevent(string data)
        {
            Data = data;
        }
        public string Data { get; set; }
    }

    /// <summary>
    /// Managed import of the COM IObjectSafety interface; PreserveSig makes each method's int
    /// result the HRESULT itself instead of turning failures into exceptions.
    /// </summary>
    [ComImport]
    [GuidAttribute("CB5BDC81-93C1-11CF-8F20-00805F2CD064")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface IObjectSafety
    {
        [PreserveSig]
        int GetInterfaceSafetyOptions(
            ref Guid riid,
            out int pdwSupportedOptions,
            out int pdwEnabledOptions);

        [PreserveSig]
        int SetInterfaceSafetyOptions(
            ref Guid riid,
            int dwOptionSetMask,
            int dwEnabledOptions);
    }
}
