using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using HorizontalAlignment = NPOI.SS.UserModel.HorizontalAlignment;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using SyneRel;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class CPrt2XLSTests
{
    private readonly string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
    private readonly List<int> erros = new List<int>();
    private readonly CPrt2XLS conv = new CPrt2XLS();

    public CPrt2XLSTests()
    {
        Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
        Directory.CreateDirectory(dir);
        conv.Erro += (code, message) => erros.Add(code);
    }

    // Writes a layout as a DataSet does, one item per (PosX, PosY, datatype, value) with default fonts.
    private string Layout(params object[][] items)
    {
        DataTable dt = new DataTable("Item");
        foreach (string col in "PosX PosY sortc sortl datatype value FontName FontSize FontBold fontunderline fontitalic Alignment Final_Column Final_Line".Split(' ')) { dt.Columns.Add(col); }
        foreach (object[] i in items)
        {
            dt.Rows.Add(i[0], i[1], string.Format("{0:D6}", i[0]), string.Format("{0:D6}", i[1]), i[2], i[3], "Arial", i.Length > 4 ? i[4] : 10, false, false, false, 0, 0, 0);
        }
        DataSet ds = new DataSet("Layout");
        ds.Tables.Add(dt);
        string path = Path.Combine(dir, "layout.xml");
        ds.WriteXml(path);
        return path;
    }

    private static ISheet Sheet(string path)
    {
        using (FileStream file = File.OpenRead(path)) { return new HSSFWorkbook(file).GetSheetAt(0); }
    }

    // Runs ConverteClean and answers its dialog as a user would once it opens.
    private string ConverteClean(string layout, string target, bool ok)
    {
        using (System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 100 })
        {
            timer.Tick += (s, e) =>
            {
                frmCPrt2XLS frm = Application.OpenForms.OfType<frmCPrt2XLS>().FirstOrDefault();
                if (frm == null) { return; }
                timer.Stop();
                frm.Controls.OfType<TextBox>().Single().Text = target;
                frm.Controls.OfType<CheckBox>().Single().Checked = true;
                ((Button)(ok ? frm.AcceptButton : frm.CancelButton)).PerformClick();
            };
            timer.Start();
            return conv.ConverteClean(layout, "", "", "", "", "", "", "");
        }
    }

    private static IFont Font(ICell cell)
    {
        return cell.CellStyle.GetFont(cell.Sheet.Workbook);
    }

    [Fact]
    public void Converte_WritesEachItemAtItsPlaceWithValueAndStyle()
    {
        int progresso = 0;
        conv.Progresso += (line, count) => progresso++;
        string target = Path.Combine(dir, "out.xls");

        Assert.True(conv.Converte("layout.xml", target));

        ISheet sheet = Sheet(target);
        ICell title = sheet.GetRow(0).GetCell(0), date = sheet.GetRow(0).GetCell(1), pencils = sheet.GetRow(1).GetCell(0);
        Assert.Equal(new object[] { "Report", "Arial", 14.0, true, HorizontalAlignment.Center },
                     new object[] { title.StringCellValue, Font(title).FontName, Font(title).FontHeightInPoints, Font(title).IsBold, title.CellStyle.Alignment });
        Assert.Equal(new object[] { new DateTime(2026, 3, 15), "MM/dd/yyyy", HorizontalAlignment.Right },
                     new object[] { date.DateCellValue, date.CellStyle.GetDataFormatString(), date.CellStyle.Alignment });
        Assert.Equal(new object[] { "Pencils", "Times New Roman", true, HorizontalAlignment.Left },
                     new object[] { pencils.StringCellValue, Font(pencils).FontName, Font(pencils).IsItalic, pencils.CellStyle.Alignment });
        Assert.Equal(42, sheet.GetRow(1).GetCell(1).NumericCellValue);
        Assert.Equal(1.25, sheet.GetRow(1).GetCell(2).NumericCellValue);
        Assert.Equal(FontUnderlineType.Single, Font(sheet.GetRow(1).GetCell(2)).Underline);
        Assert.Equal(1000000, sheet.GetRow(2).GetCell(1).NumericCellValue);
        Assert.Equal(2, sheet.LastRowNum);
        Assert.Equal(6, progresso);
    }

    [Fact]
    public void Converte_WritesAValueThatFailsToConvertAsText()
    {
        string target = Path.Combine(dir, "out.xls");

        Assert.True(conv.Converte(Layout(new object[] { 10, 10, "currency", "abc" }), target));

        Assert.Equal("abc", Sheet(target).GetRow(0).GetCell(0).StringCellValue);
    }

    [Fact]
    public void Converte_ReportsErrorsByCode()
    {
        string target = Path.Combine(dir, "out.xls");

        Assert.False(conv.Converte(Path.Combine(dir, "missing.xml"), target));
        Assert.False(conv.Converte(Layout(new object[] { 10, 10, "text", "a" }, new object[] { 20, 10, "text", "b", "big" }), target));
        Assert.False(conv.Converte(Layout(new object[] { 10, 10, "text", "a" }), Path.Combine(dir, "no", "out.xls")));

        Assert.Equal(new[] { 1, 2, 3 }, erros);
        Assert.False(File.Exists(target));
        Assert.NotEqual("", conv.LastErrorMessage);
    }

    [Fact]
    public void Converte_SkipsOnlyTheItemsPastTheLastLineOfASheet()
    {
        string target = Path.Combine(dir, "out.xls");
        object[][] items = Enumerable.Range(1, 65537).Reverse().Select(y => new object[] { 10, y, "integer", y }).ToArray();

        Assert.True(conv.Converte(Layout(items), target));

        ISheet sheet = Sheet(target);
        Assert.Equal(65535, sheet.LastRowNum);
        Assert.Equal(65536, sheet.GetRow(65535).GetCell(0).NumericCellValue);
    }

    [Fact]
    public void ConverteClean_WritesTheChosenFileInTheDefaultFont()
    {
        string target = Path.Combine(dir, "out.xls");

        Assert.Equal(target, ConverteClean("layout.xml", target, true));

        ICell title = Sheet(target).GetRow(0).GetCell(0);
        Assert.Equal("Report", title.StringCellValue);
        Assert.Equal(new object[] { "Arial", 10.0, false, HorizontalAlignment.Center },
                     new object[] { Font(title).FontName, Font(title).FontHeightInPoints, Font(title).IsBold, title.CellStyle.Alignment });
    }

    [Fact]
    public void ConverteClean_ReturnsEmptyWhenNothingIsWritten()
    {
        string target = Path.Combine(dir, "out.xls");

        Assert.Equal("", ConverteClean("layout.xml", target, false));
        Assert.Equal("", ConverteClean(Path.Combine(dir, "missing.xml"), target, true));
        Assert.Equal("", ConverteClean("layout.xml", Path.Combine(dir, "no", "out.xls"), true));

        Assert.False(File.Exists(target));
        Assert.Equal(new[] { 1, 3 }, erros);
    }
}
