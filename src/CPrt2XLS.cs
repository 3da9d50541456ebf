/*
 * Converts an XML file of positioned text items into a C1Excel workbook and saves it to disk. Both
 * public entry points read the XML into a DataSet and run SetLinCol, which turns each item's PosX
 * and PosY into 1-based column and line numbers. DataSetToXLS then writes one styled cell per row
 * and saves the workbook. ConverteClean first shows a dialog that supplies the target file and a
 * flag to drop fonts, while Converte takes the target directly. Failures set LastErrorNum and
 * LastErrorMessage, raise Erro with code 1 for reading, 2 for a cell or 3 for saving, and make the
 * method return "" or false.
 */
using System;
using C1.C1Excel;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;

namespace SyneRel
{
    public class CPrt2XLS
    {
        /// <summary>
        /// Set to 1 on any failure and never cleared, so a later success leaves the earlier error
        /// values in place.
        /// </summary>
        private int m_lasterrornum = 0;
        private string m_lasterrormessage = "";

        public event Progresso_EventHandler Progresso;
        public event Erro_EventHandler Erro;

        public int LastErrorNum { get { return m_lasterrornum; } }

        public string LastErrorMessage { get { return m_lasterrormessage; } }

        public CPrt2XLS()
        {

        }

        /// <summary>
        /// Returns null after reporting any open or parse error, and callers treat null as failure.
        /// The finally block closes the reader even when ReadXml throws.
        /// </summary>
        private DataSet ReadXmlFile(string xmlFileNameOrigem)
        {
            DataSet ds;
            try
            {
                ds = new DataSet();
                XmlReader xmlfile = XmlReader.Create(xmlFileNameOrigem);
                try
                {
                    ds.ReadXml(xmlfile);
                }
                finally
                {
                    xmlfile.Close();
                }
            }
            catch (Exception e)
            {
                Cursor.Current = Cursors.Default;
                m_lasterrornum = 1;
                m_lasterrormessage = e.Message;
                if (Erro != null)
                {
                    Erro(1, e.Message);
                }
                return null;
            }

            return ds;
        }

        /// <summary>
        /// Returns the chosen file name on success. Returns "" if reading fails, the dialog gives
        /// no file name, or writing fails.
        /// </summary>
        public String ConverteClean(string xmlFileNameOrigem, string SQLServer, string SQLDb, string SQLAuthMode,
                                    string SQLLogin, string SQLPwd, string PrintKey, string PrintKeyUser)
        {

            System.GC.Collect();
            string filenamedestino = "";
            bool clearformats = false;
            DataSet ds = ReadXmlFile(xmlFileNameOrigem);
            if (ds == null)
            {
                return "";
            }

            // The dialog receives the DataSet by reference along with the connection values. A
            // blank FileNameDestino after it closes means nothing is written.
            frmCPrt2XLS frm = new frmCPrt2XLS(ref ds, SQLServer, SQLDb, SQLAuthMode, SQLLogin, SQLPwd, PrintKey, PrintKeyUser);
            frm.ShowDialog();
            filenamedestino = frm.FileNameDestino;
            clearformats = frm.ClearFormats;
            // Both properties are read before Dispose so they are not taken from a disposed form.
            frm.Dispose();
            if (filenamedestino.Trim() == "")
            {
                return "";
            }

            Cursor.Current = Cursors.WaitCursor;
            // Must run before DataSetToXLS, which reads the Final_Column and Final_Line values
            // this fills.
            SetLinCol(ref ds);
            // A failed save returns "", as a cancel does.
            bool retok = DataSetToXLS(ref ds, filenamedestino, clearformats);
            Cursor.Current = Cursors.Default;
            ds.Dispose();

            return retok ? filenamedestino : "";
        }

        /// <summary>
        /// The same pipeline without a dialog, always keeping fonts. On a read failure ReadXmlFile
        /// restores the cursor; otherwise DataSetToXLS does.
        /// </summary>
        public bool Converte(string xmlFileNameOrigem, string xlsFilenameDestino)
        {

            System.GC.Collect();
            Cursor.Current = Cursors.WaitCursor;
            DataSet ds = ReadXmlFile(xmlFileNameOrigem);
            if (ds == null)
            {
                return false;
            }
            SetLinCol(ref ds);
            bool retok = DataSetToXLS(ref ds, xlsFilenameDestino, false);
            ds.Dispose();

            return retok;

        }

        /// <summary>
        /// Rows from every table go to the first sheet. Any cell error stops the whole export
        /// without saving.
        /// </summary>
        private bool DataSetToXLS(ref DataSet ds, string xlsFilenameDestino, bool ClearFormats)
        {
            // Read once from the current culture and used as the display format of every date
            // cell.
            string dtf = System.Threading.Thread.CurrentThread.CurrentCulture.DateTimeFormat.ShortDatePattern;

            C1XLBook mybook = new C1XLBook();

            XLSheet mysheet = mybook.Sheets[0];

            foreach (DataTable dt in ds.Tables)
            {

                foreach (DataRow row in dt.Rows)
                {
                    try
                    {
                        // SetLinCol numbers from 1 and the sheet from 0, so Final_Line 1 and
                        // Final_Column 3 land in sheet row 0, column 2.
                        int Final_Column = System.Convert.ToInt32(row["Final_Column"]) - 1;
                        int Final_Line = System.Convert.ToInt32(row["Final_Line"]) - 1;
                        if (Progresso != null)
                        {
                            // The first argument is the row's line index, not a running count, so
                            // in table order the reported value can jump back and forth.
                            Progresso(Final_Line, dt.Rows.Count);
                        }
                        // A sheet holds lines 0 to 65535. Rows come in table order rather than line
                        // order, so a row past the limit is skipped and the rest are still written.
                        if (Final_Line > 65535)
                        {
                            continue;
                        }
                        string datatype = row["datatype"].ToString();
                        Object value = row["value"];
                        string fontname = row["FontName"].ToString();
                        int fontsize = System.Convert.ToInt16(row["FontSize"]);
                        bool fontbold = System.Convert.ToBoolean(row["FontBold"]);
                        bool fontunderline = System.Convert.ToBoolean(row["fontunderline"]);
                        bool fontitalic = System.Convert.ToBoolean(row["fontitalic"]);
                        int align = System.Convert.ToInt16(row["Alignment"]);
                        FontStyle fontstyle = FontStyle.Regular;
                        if (fontbold) { fontstyle = fontstyle | FontStyle.Bold; }
                        if (fontunderline) { fontstyle = fontstyle | FontStyle.Underline; }
                        if (fontitalic) { fontstyle = fontstyle | FontStyle.Italic; }

                        // A new style is made for each cell, so the date format set below affects
                        // only that cell.
                        XLStyle fstyle = new XLStyle(mybook);

                        // ClearFormats drops only the font; alignment is still applied.
                        if (ClearFormats == false)
                        {
                            fstyle.Font = new Font(fontname, fontsize, fontstyle);
                        }
                        // Codes 0, 1 and 2 map to left, center and right, and any other code falls
                        // back to left.
                        if (align == 0)
                        {
                            fstyle.AlignHorz = XLAlignHorzEnum.Left;
                        }
                        else if (align == 1)
                        {
                            fstyle.AlignHorz = XLAlignHorzEnum.Center;
                        }
                        else if (align == 2)
                        {
                            fstyle.AlignHorz = XLAlignHorzEnum.Right;
                        }
                        else
                        {
                            fstyle.AlignHorz = XLAlignHorzEnum.Left;
                        }

                        XLCell cell = mysheet[Final_Line, Final_Column];

                        cell.Style = fstyle;

                        // Type names are compared in lower case. Each typed conversion falls back
                        // to the value's text, so a "long" outside Int32 range or a non-numeric
                        // "currency" is stored as a string.
                        if (datatype.ToLower() == "integer" || datatype.ToLower() == "long")
                        {
                            try { cell.Value = System.Convert.ToInt32(value); }
                            catch { cell.Value = value.ToString(); }
                        }
                        else if (datatype.ToLower() == "currency")
                        {
                            try { cell.Value = System.Convert.ToDouble(value); }
                            catch { cell.Value = value.ToString(); }
                        }
                        else if (datatype.ToLower() == "date")
                        {
                            // Example: a "date" value that parses becomes a DateTime shown with
                            // the culture's short date pattern, such as d/M/yyyy.
                            try { cell.Value = System.Convert.ToDateTime(value); cell.Style.Format = dtf; }
                            catch { cell.Value = value.ToString(); }
                        }
                        else
                        {
                            cell.Value = value;
                        }
                    }
                    catch (Exception e)
                    {
                        // The book is disposed and false returned, so no partial file is saved.
                        m_lasterrornum = 1;
                        m_lasterrormessage = e.Message;
                        if (Erro != null)
                        {
                            Erro(2, e.Message);
                        }
                        Cursor.Current = Cursors.Default;
                        mybook.Dispose();
                        return false;

                    }
                }

            }

            // save as XLS


            try
            {

                // Saving overwrites or creates the target file; errors here are reported with code
                // 3.
                mybook.Save(xlsFilenameDestino);

            }
            catch (Exception e)
            {
                Cursor.Current = Cursors.Default;
                m_lasterrornum = 1;
                m_lasterrormessage = e.Message;
                if (Erro != null)
                {
                    Erro(3, e.Message);
                }
                mybook.Dispose();
                return false;
            }

            Cursor.Current = Cursors.Default;
            mybook.Dispose();

            return true;
        }

        /// <summary>
        /// Sorts the first table by sortc and walks it in order, adding 1 to the column number
        /// whenever PosX differs from the previous row's. It then does the same with sortl and PosY
        /// for line numbers.
        /// </summary>
        private void SetLinCol(ref DataSet ds)
        {

            // The first row gets number 1 unless its PosX is -2500.
            float cval = -2500;
            int ucol = 0;
            int uline = 0;

            DataView dv = new DataView(ds.Tables[0]);
            // Only adjacent rows are compared. PosX values 10, 10, 40 in sortc order give columns
            // 1, 1, 2, but 10, 40, 10 give 1, 2, 3.
            dv.Sort = "sortc asc";

            foreach (DataRowView row in dv)
            {
                float posx = System.Convert.ToSingle(row["PosX"]);
                if (posx != cval)
                {
                    ucol += 1;
                    cval = posx;
                }

                // Written through row.Row to the table itself; this does not change the sortc
                // order being walked.
                row.Row["Final_Column"] = ucol;
            }

            cval = -2500;
            dv.Sort = "sortl asc";
            foreach (DataRowView row in dv)
            {
                float posy = System.Convert.ToSingle(row["PosY"]);
                if (posy != cval)
                {
                    uline += 1;
                    cval = posy;
                }

                row.Row["Final_Line"] = uline;
            }

            dv.Dispose();

        }

    }

}
