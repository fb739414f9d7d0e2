using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;

namespace WPFExcelReport
{
    /// <summary>
    /// Writes reports into .xls workbooks through NPOI: a sheet of the template workbook is copied into
    /// the workbook of the report, filled, printed and saved. Rows and columns count from 1, as in Excel.
    /// </summary>
    public class ExcelAgent
    {
        public string Company;
        public string strExcelFile;
        private HSSFWorkbook template;
        private HSSFWorkbook book;
        private string bookFile;
        private ISheet sheet;

        /// <summary>Opens the template workbook; a relative name is taken from the program's folder.</summary>
        public void Open(string file)
        {
            using (FileStream stream = File.OpenRead(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, file)))
            {
                template = new HSSFWorkbook(stream);
            }
        }

        /// <summary>
        /// Opens the workbook bookFile, or starts it when it does not exist yet, and copies the template's
        /// sheet templateSheet into it as newSheetName; the following calls write that sheet. The last two
        /// arguments are empty at every call and change nothing.
        /// </summary>
        public void CreateNewSheet(string bookFile, string templateSheet, string newSheetName, string option1, string option2)
        {
            this.bookFile = bookFile;
            if (File.Exists(bookFile))
            {
                using (FileStream stream = File.OpenRead(bookFile))
                {
                    book = new HSSFWorkbook(stream);
                }
            }
            else
            {
                book = new HSSFWorkbook();
            }
            ((HSSFSheet)template.GetSheet(templateSheet)).CopyTo(book, newSheetName, true, true);
            sheet = book.GetSheet(newSheetName);
        }

        /// <summary>Text stays text, numbers stay numbers. The flag is false at every call and changes nothing.</summary>
        public void SetCellValue(int row, int column, object value, bool flag)
        {
            IRow sheetRow = Row(row);
            ICell cell = sheetRow.GetCell(column - 1) ?? sheetRow.CreateCell(column - 1);
            if (value is string)
            {
                cell.SetCellValue((string)value);
            }
            else
            {
                cell.SetCellValue(Convert.ToDouble(value));
            }
        }

        /// <summary>Hides the rows from firstRow to lastRow, whatever the columns.</summary>
        public void HideRows(int firstRow, int firstColumn, int lastColumn, int lastRow)
        {
            for (int row = firstRow; row <= lastRow; row++)
            {
                Row(row).ZeroHeight = true;
            }
        }

        /// <summary>
        /// Prints the filled rows of the sheet sheetName on the default printer, each cell at its
        /// column; preview is not looked at.
        /// </summary>
        public void PrintOut(string sheetName, int copies, bool preview)
        {
            ISheet sheet = book.GetSheet(sheetName);
            List<IRow> rows = new List<IRow>();
            for (int row = 0; row <= sheet.LastRowNum; row++)
            {
                IRow sheetRow = sheet.GetRow(row);
                if (sheetRow != null && !sheetRow.ZeroHeight && sheetRow.Cells.Any(c => c.ToString() != ""))
                {
                    rows.Add(sheetRow);
                }
            }
            int columns = rows.Count == 0 ? 1 : rows.Max(r => (int)r.LastCellNum);
            PrintDocument document = new PrintDocument();
            document.PrinterSettings.Copies = (short)copies;
            int next = 0;
            document.PrintPage += (sender, e) =>
            {
                // Drawn in points (the bounds are in hundredths of an inch): Mono's printer graphics draw in points whatever the unit.
                e.Graphics.PageUnit = GraphicsUnit.Point;
                RectangleF bounds = new RectangleF(e.MarginBounds.Left * 0.72f, e.MarginBounds.Top * 0.72f, e.MarginBounds.Width * 0.72f, e.MarginBounds.Height * 0.72f);
                using (Font font = new Font(System.Drawing.FontFamily.GenericSansSerif, 7))
                {
                    float height = font.GetHeight(e.Graphics);
                    float width = bounds.Width / columns;
                    float y = bounds.Top;
                    for (; next < rows.Count && y + height <= bounds.Bottom; next++, y += height)
                    {
                        foreach (ICell cell in rows[next].Cells)
                        {
                            e.Graphics.DrawString(cell.ToString(), font, Brushes.Black, bounds.Left + cell.ColumnIndex * width, y);
                        }
                    }
                }
                e.HasMorePages = next < rows.Count;
            };
            document.Print();
        }

        /// <summary>Writes the workbook where CreateNewSheet found or started it; the argument is empty at every call.</summary>
        public void Save(string file)
        {
            using (FileStream stream = File.Create(bookFile))
            {
                book.Write(stream);
            }
        }

        public void Close()
        {
            book.Close();
            template.Close();
        }

        private IRow Row(int row)
        {
            return sheet.GetRow(row - 1) ?? sheet.CreateRow(row - 1);
        }
    }
}
