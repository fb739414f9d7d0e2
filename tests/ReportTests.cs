/*
 * Builds delivery notes from in-memory tables of rolls, wiring GDELIVERYData and GDELIVERYReport
 * the way GenerateReport does. It then reads back the .xls workbook the report saved in the
 * working folder and checks cells by 1-based row and column. Forget first deletes a factory's
 * workbooks, because a later note for the same factory adds a sheet to the existing file. The
 * print test watches the folder of a CUPS-PDF printer for the printed note.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using Xunit;

namespace WPFExcelReport.Tests
{
    public class ReportTests
    {
        /// <summary>
        /// The folder where the default printer, a CUPS-PDF queue, is expected to write each
        /// printed job as a PDF.
        /// </summary>
        const string PdfFolder = "/var/spool/cups-pdf/out";

        static DataTable Rolls(params object[] metres)
        {
            DataTable rolls = new DataTable("WBBST");
            rolls.Columns.Add("WBBSTKNR");
            // MTR takes the type of its first value: decimals for Rolls(count) and strings in the
            // bad-metres test, so "x" reaches the report unconverted.
            rolls.Columns.Add("MTR", metres[0].GetType());
            for (int i = 0; i < metres.Length; i++) rolls.Rows.Add("R" + (i + 1), metres[i]);
            return rolls;
        }

        static DataTable Rolls(int count)
        {
            // Roll i measures 100 + 0.36·i, so R1 is 100.36 and R2 is 100.72. The second decimal
            // is never 5, so rounding to one place never meets a tie.
            return Rolls(Enumerable.Range(1, count).Select(i => (object)(100m + i * 0.36m)).ToArray());
        }

        /// <summary>The note as GDELIVERY.GenerateReport wires it; returns the day's workbook of the factory.</summary>
        static HSSFWorkbook Note(string factory, string article, DataTable rolls, string printType)
        {
            Dictionary<string, object> dicParamater = Program.Parameters();
            dicParamater["ARTICLE"] = article;
            dicParamater["FACTORY"] = factory;
            dicParamater["WBBDPART"] = "B1";
            GDELIVERYData m_DataX = new GDELIVERYData(dicParamater);
            GDELIVERYReport m_rpt = new GDELIVERYReport(dicParamater);
            m_rpt.dsSource = new DataSet();
            m_rpt.dsSource.Tables.Add(rolls);
            m_rpt.PrintType = printType;
            m_rpt.exAgent = m_DataX.exAgent;
            m_rpt.GetGDELIVERYReport("EXCEL");
            // Single fails if the report saved no workbook for the factory, or more than one.
            using (FileStream stream = File.OpenRead(Directory.GetFiles(".", "*" + factory + "*.xls").Single()))
            {
                return new HSSFWorkbook(stream);
            }
        }

        static void Forget(string factory)
        {
            foreach (string file in Directory.GetFiles(".", "*" + factory + "*.xls")) File.Delete(file);
        }

        static ICell Cell(ISheet sheet, int row, int column)
        {
            return sheet.GetRow(row - 1)?.GetCell(column - 1);
        }

        static bool Hidden(ISheet sheet, int row)
        {
            // A row that was never created counts as shown.
            return sheet.GetRow(row - 1)?.ZeroHeight == true;
        }

        [Fact]
        public void DeliveryNote_FillsBlocksAndPages_AndAddsASheetPerNote()
        {
            Forget("NOTE45");
            ISheet sheet = Note("NOTE45", "A100-12-3", Rolls(45), "JustExcel").GetSheetAt(0);
            Assert.StartsWith("A100-12-3-B1-", sheet.SheetName);
            // Row 8 holds the factory, the article and WBBDPART at columns 1, 6 and 11.
            Assert.Equal(new[] { "NOTE45", "A100-12-3", "B1" }, new[] { 1, 6, 11 }.Select(c => Cell(sheet, 8, c).StringCellValue));
            // Month and day are not zero-padded in the long date.
            Assert.Equal(DateTime.Now.Year + "年" + DateTime.Now.Month + "月" + DateTime.Now.Day + "日", Cell(sheet, 5, 23).StringCellValue);
            Assert.StartsWith(DateTime.Now.ToString("yyyyMMdd"), Cell(sheet, 4, 23).StringCellValue);
            for (int roll = 1; roll <= 10; roll++)
            {
                // Rolls fill blocks of ten rows from row 11, each block seven columns right of the
                // last. R1–R10 sit at column 1, R11 at column 8 and R31–R40 at column 22, so one
                // page holds 40 rolls.
                Assert.Equal("R" + roll, Cell(sheet, 10 + roll, 1).StringCellValue);
                // Metres are rounded to one decimal, so R1's 100.36 becomes 100.4.
                Assert.Equal((double)Math.Round(100m + roll * 0.36m, 1), Cell(sheet, 10 + roll, 6).NumericCellValue);
            }
            Assert.Equal("R11", Cell(sheet, 11, 8).StringCellValue);
            // The second page starts 26 rows down: its header repeats at row 34 (8 + 26), and R41
            // sits at row 37 (11 + 26).
            Assert.Equal("NOTE45", Cell(sheet, 34, 1).StringCellValue);
            Assert.Equal("R41", Cell(sheet, 37, 1).StringCellValue);
            Assert.Equal("R45", Cell(sheet, 41, 1).StringCellValue);
            // With two pages, rows 1 to 52 stay shown and every row after them is hidden.
            Assert.False(Hidden(sheet, 52));
            Assert.True(Hidden(sheet, 53) && Hidden(sheet, 999));

            // The note is for the same factory, so it is added as a second sheet to the existing
            // workbook.
            Assert.Equal(2, Note("NOTE45", "A200-5-1", Rolls(3), "JustExcel").NumberOfSheets);
        }

        [Fact]
        public void DeliveryNote_FortyRollsFillOnePage()
        {
            Forget("NOTE40");
            ISheet sheet = Note("NOTE40", "A100-12-3", Rolls(40), "JustExcel").GetSheetAt(0);
            Assert.Equal("R40", Cell(sheet, 20, 22).StringCellValue);
            // Exactly 40 rolls start no second page, and hiding begins right after the first
            // page's 26 rows.
            Assert.Null(Cell(sheet, 34, 1));
            Assert.False(Hidden(sheet, 26));
            Assert.True(Hidden(sheet, 27));
        }

        [Fact]
        public void DeliveryNote_MetresNotANumber_LogsAndSavesNothing()
        {
            Forget("BADMTR");
            // The report is expected to log the FormatException from the text metres, rethrow it
            // and save nothing.
            string log = DataTests.Logged(() => Assert.Throws<FormatException>(() => Note("BADMTR", "A100-12-3", Rolls("1.5", "2.5", "x", "4"), "JustExcel")));
            Assert.Contains("ERROR", log);
            Assert.Empty(Directory.GetFiles(".", "*BADMTR*.xls"));
        }

        [Fact]
        public void Print_PrintsTheNoteOnTheDefaultPrinterAndSaves()
        {
            Forget("PRINT");
            string[] before = Directory.GetFiles(PdfFolder, "*.pdf");
            // DirectPrint still saves the workbook, here with its single sheet.
            Assert.Equal(1, Note("PRINT", "A100-12-3", Rolls(45), "DirectPrint").NumberOfSheets);
            string pdf = null;
            // Polls for a new PDF for up to 120 × 0.5 s = 60 s.
            for (int i = 0; i < 120 && pdf == null; i++)
            {
                Thread.Sleep(500);
                pdf = Directory.GetFiles(PdfFolder, "*.pdf").Except(before).FirstOrDefault();
            }
            Assert.NotNull(pdf);
            Thread.Sleep(1000);
            Process pdftotext = Process.Start(new ProcessStartInfo("pdftotext", "\"" + pdf + "\" -") { RedirectStandardOutput = true, UseShellExecute = false });
            string text = pdftotext.StandardOutput.ReadToEnd();
            pdftotext.WaitForExit();
            // R11 is in the second block of the first page and R45 is on the second page, so the
            // text must hold both printed pages.
            Assert.Contains("R11", text);
            Assert.Contains("R45", text);
        }
    }
}
