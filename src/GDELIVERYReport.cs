/*
 * Writes the selected pieces into a new sheet made from an Excel template, then saves, prints or
 * opens the workbook. The constructor fixes the header values and ORDERNO stamp from the
 * dictionary and the clock; GetGDELIVERYReport opens the template, adds the sheet, calls
 * FillInWBBST on dsSource's WBBST table and finishes by PrintType. FillInWBBST fills blocks of ten
 * rows, four blocks across per page, and HideNullRows hides what follows the last page. Cells go
 * through exAgent, which the caller must set first.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OracleClient;
using System.Collections;
using ReflectionStudio.Core.Events;
using System.Diagnostics;


namespace WPFExcelReport
{
     class GDELIVERYReport : BaseReport
    {
        private Byte[] b;
        string VKAUFNum = "";
        string CellName = "";
        string CellValue = "";
        string ARTICLE = "";
        string FACTORY = "";
        string WBBDPART = "";
        string DATE = "";
        string ORDERNO = "";
        String WBBTAX;
        public string Customer = "";
        public string Address = "";
 
        String orderComments = "备注：";
        String DocType;
        String strCompany;
        String strExcelFile;
        string DateCurrent = "";
        public ArrayList listVV06;
        public ArrayList ListColor;
        public ArrayList listBatchNo;
        public String PrintType = "JustExcel";
        public GDELIVERYReport()
            : base()
        {
        }
        /// <summary>
        /// Needs ARTICLE, FACTORY, WBBDPART, DocType, Company and ExcelFile; a missing key throws
        /// KeyNotFoundException. DateCurrent has no zero padding.
        /// </summary>
        public GDELIVERYReport(Dictionary<string, object> dicParamater) : base(dicParamater)
        {
            this.ARTICLE = dicParamater["ARTICLE"].ToString().Trim();
            this.FACTORY = dicParamater["FACTORY"].ToString().Trim();
            this.WBBDPART = dicParamater["WBBDPART"].ToString().Trim();
            
            this.DocType = dicParamater["DocType"].ToString().Trim();
            this.strCompany = dicParamater["Company"].ToString().Trim();
            this.strExcelFile = dicParamater["ExcelFile"].ToString().Trim();
            DateCurrent = System.DateTime.Now.Year.ToString() + "年" + System.DateTime.Now.Month.ToString() + "月" + System.DateTime.Now.Day.ToString() + "日";
            // Month and day are zero-padded, so each day has its own string.
            // ORDERNO adds the short time without colons, in the current culture's format.
            DATE = System.DateTime.Now.Year.ToString() + System.DateTime.Now.Month.ToString("00") + System.DateTime.Now.Day.ToString("00");
            ORDERNO = DATE + System.DateTime.Now.ToShortTimeString().Replace(":","");
        }
        /// <summary>
        /// currentRow rises before each write, so the first piece lands on row 11, serial at
        /// startCell, MTR five columns right. The 11th piece makes currentRow 21, ten past
        /// pageFirstRow, so it returns to 11 seven columns right; blocks start at columns 1, 8, 15,
        /// 22. The 41st piece ends four blocks: the page advances to row 1*26+10+1 = 37, column 1,
        /// with its header at rows 34, 31, 30. Exceptions are logged and rethrown.
        /// </summary>
        private void FillInWBBST(DataTable dtSource)
        {
            try
            {
                string SERIALNO = "";
                string MTR = "";
                int currentRow = 0;
                int startRow = 10;
                int startCell = 1;
                int currentPages = 0;
                int currentCopys = 0; //每张纸的份数
                int currentMaxRows = 26;         //每页可记录的行数  
                int pageFirstRow = 11;        //本页第一条记录所在的行，每块记满10条回到此行
                currentRow = startRow;
                bool isfirstrow = true;
                decimal MTR_value = 0;
                foreach (DataRow drWBBD in dtSource.Rows)
                {
                    SERIALNO = drWBBD["WBBSTKNR"].ToString().Trim();
                    MTR = drWBBD["MTR"].ToString();

                    // Rounded to one decimal. An empty or non-numeric MTR throws, and the note is
                    // neither printed nor saved.
                    MTR_value = Math.Round(Convert.ToDecimal(MTR), 1);
                    currentRow = currentRow + 1;

                    if (currentRow - pageFirstRow == 10)
                    {
                        currentRow = pageFirstRow;
                        startCell = startCell + 7;
                        currentCopys = currentCopys + 1;
                        if (currentCopys == 4)
                        {
                            currentCopys = 0;
                            currentPages = currentPages + 1;
                            currentRow = (currentPages * currentMaxRows + startRow + 1);
                            pageFirstRow = currentRow;
                         
                            startCell = 1;
                            exAgent.SetCellValue(currentRow - 3, startCell, this.FACTORY, false);
                            exAgent.SetCellValue(currentRow - 3, startCell+5, this.ARTICLE, false);
                            exAgent.SetCellValue(currentRow - 3, startCell + 10, this.WBBDPART, false);
                            exAgent.SetCellValue(currentRow - 6, startCell + 22, this.DateCurrent, false);
                            exAgent.SetCellValue(currentRow - 7, startCell + 22, this.ORDERNO, false);
                        }
                    }

                    // Only the first page's header is written here, at rows 8, 5 and 4; later
                    // pages get theirs when the page advances, as isfirstrow is then false.
                    if (currentCopys == 0 && isfirstrow)
                    {
                      
                        exAgent.SetCellValue(currentRow - 3, startCell, this.FACTORY, false);
                        exAgent.SetCellValue(currentRow - 3, startCell+5, this.ARTICLE, false);
                        exAgent.SetCellValue(currentRow - 3, startCell + 10, this.WBBDPART, false);
                         exAgent.SetCellValue(currentRow - 6, startCell + 22, this.DateCurrent, false);
                         exAgent.SetCellValue(currentRow - 7, startCell+22, this.ORDERNO, false);
                         isfirstrow = false;
                    }

                    exAgent.SetCellValue(currentRow, startCell, SERIALNO, false);
                    exAgent.SetCellValue(currentRow, startCell + 5, MTR_value, false);
                }
                HideNullRows(currentPages);
            }
            catch (Exception ex)
            {
                Tracer.Error(ex.StackTrace, ex);
                throw;
            }
        }

        /// <summary>
        /// pages is the zero-based last page, so 0 hides from row 27 and 1 from row 53; the 26 must
        /// match currentMaxRows. Errors are only logged, so saving goes on.
        /// </summary>
        private void HideNullRows(int pages)
        {
            try
            {
                exAgent.HideRows((pages + 1) * 26 + 1, 1, 200, 999);
            }
            catch (Exception ex)
            {
                Tracer.Error(ex.StackTrace, ex);
            }
        }
        /// <summary>
        /// Only EXCEL opens the template and fills the sheet. The workbook name is FACTORY plus
        /// DATE, so one factory's notes of one day share a file, in sheets named ARTICLE-WBBDPART
        /// plus the colon-free short time. DirectPrint prints before Save, OpenExcel starts Excel
        /// after Close, JustExcel only saves.
        /// </summary>
        public void GetGDELIVERYReport(String fileType)
        {
            string bookFile = "";
            string SheetNameByOrderNo = "";
            string templateSheet = "GDELIVERY";

            string FileName = "";
            switch (fileType)
            {
                case "EXCEL":
                    FileName = this.strExcelFile;
                    exAgent.Open(FileName);
                    exAgent.Company = this.strCompany;
                    exAgent.strExcelFile = this.strExcelFile;
                    bookFile = @"C:\obvezo.w\Report\发货单\" + FACTORY + DATE + ".xls";
                    SheetNameByOrderNo = ARTICLE + "-" + WBBDPART+"-"+System.DateTime.Now.ToShortTimeString().Replace(":", "");
                    exAgent.CreateNewSheet(bookFile, templateSheet, SheetNameByOrderNo, "", "");

                    FillInWBBST(dsSource.Tables["WBBST"]);
                    break;
            }


            if (exAgent != null)
            {

                if (PrintType == "DirectPrint")
                {
                    exAgent.PrintOut(SheetNameByOrderNo, 1, false);
                }
                exAgent.Save("");
                exAgent.Close();
                if (PrintType == "OpenExcel")
                {
                    Process.Start("EXCEL.EXE", bookFile);
                }

            }
        }
    }
}
