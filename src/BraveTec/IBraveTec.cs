/*
 * Declares a COM-callable contract for writing spreadsheet output from strings (headers, widths,
 * rows, totals, cells and sheets) and mailing a file, plus an event delegate.
 */
using System;

namespace BraveTec
{
    /// <summary>
    /// Dual lets COM clients call through IDispatch late binding or the vtable; registered clients
    /// bind to this Guid and member order, so both must stay stable.
    /// </summary>
    [System.Runtime.InteropServices.InterfaceType(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsDual)]
    [System.Runtime.InteropServices.ComVisible(true)]
    [System.Runtime.InteropServices.Guid("620698DC-A994-472A-8886-2E39E28BA3ED")]
    public interface IBraveTec
    {
        void XlFile(string Filename);
        void CompanyText(string cName);
        void Topheader(string header);

        void Colheader(string colheader);
        void ColumnWidth(string width);
        void WriteRow(string row);
        void Total(string total);
        void Finish();

        void InitComponent();
        void WriteCell(int r, int c, string cellText, string dataType);

        //EpplusExcelBase Member functions

        void EndExcel();
        void SetColumnWidth(int ColID,int nWidth);
        void SendMail(string para, string ToEmails, string subject, string strBody, string Fileattach);
        string FileName { get; set; }

        int StyleIndex { get; set; }

        int OpenAfterFileCreate { get; set; }

        string SheetName { get; set; }

        string AddSheet{ get; set; }

        //Member Function
        void WriteSheet();
    }

    /// <summary>
    /// Follows the sender-plus-arguments event pattern, with httpevent as the argument type.
    /// </summary>
    public delegate void httpeventhandler(object sender, httpevent e);
}
