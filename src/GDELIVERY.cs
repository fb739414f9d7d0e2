/*
 * Window that lists today's grouped WBBEW summaries, shows the pieces behind the selected summary,
 * and writes those pieces into an Excel sheet. SetUp must run first: it takes the Oracle
 * connection and proxy from the shared dictionary and builds m_Data, which the refresh and
 * selection queries use. Refresh rebuilds empty WBBEW and WBBST tables in setUI and fills WBBEW,
 * and a grid selection clears and refills WBBST. Both report buttons hand setUI, with the WBBST
 * detail currently shown, to GDELIVERYReport and differ only in print mode.
 */
#pragma warning disable 1591

namespace WPFExcelReport {
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.OracleClient;
    using System.Diagnostics;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using ReflectionStudio.Components.UserControls;
    using ReflectionStudio.Core.Events;
    using ReflectionStudio.Core.Helpers;
    
    
    /// <summary>
    /// Interaction logic for GDELIVERY.xaml
    /// </summary>
    public partial class GDELIVERY : DocumentBase
    {
        public OracleConnection OracleDB;
        public ObvezoReptServBLClient proxy;
        /// <summary>
        /// The dictionary given to SetUp; GenerateReport writes the text box values into it, and
        /// they stay there for later calls.
        /// </summary>
        Dictionary<string, object> dicParamater;
        public DataSet dsResult;
        public OracleCommand orlReadCommand = new OracleCommand();
        GDELIVERYData m_Data;
        GDELIVERYData m_DataX;
        public DataRow dwABPOS;
        public DataRow dwWBBST;
        public DataSet dsParamaters;
        public DataSet setUI = new DataSet();
        GDELIVERYReport m_rpt;
        public GDELIVERY()
        {
            this.InitializeComponent();
            base.Name = "坯布发货单";
        }
        /// <summary>
        /// Needs the OracleDB, dsParamaters and proxy keys; a missing key throws
        /// KeyNotFoundException and a value of another type throws InvalidCastException.
        /// </summary>
        public override void SetUp(System.Collections.Generic.Dictionary<string, object> dicParamater)
        {
            base.SetUp(dicParamater);
            InitializeComponent();
            this.dicParamater = dicParamater;
            this.OracleDB = (OracleConnection)dicParamater["OracleDB"];
            this.dsParamaters = (DataSet)dicParamater["dsParamaters"];
            this.proxy = (ObvezoReptServBLClient)dicParamater["proxy"];
            orlReadCommand = this.OracleDB.CreateCommand();
            orlReadCommand.Parameters.Add("OrdNum", OracleType.NVarChar).Value = "";
            m_Data = new GDELIVERYData();
            m_Data.OracleDB = this.OracleDB;
            m_Data.proxy = this.proxy;
        }
        /// <summary>
        /// Each query has WHERE 1=2, so it returns the column layout with no rows; setUI gets empty
        /// WBBEW and WBBST tables shaped like the summary and detail results, so the grids bind
        /// before any data arrives.
        /// </summary>
        private void InitDataBinding()
        {
            if (!setUI.Tables.Contains("WBBEW"))
            {
                setUI.Tables.Add("WBBEW");
            }
            if (!setUI.Tables.Contains("WBBST"))
            {
                setUI.Tables.Add("WBBST");
            }
            orlReadCommand = this.OracleDB.CreateCommand();
            orlReadCommand.CommandText = " SELECT  '' AS FACTORY,WBBART,WBBVAR,WBBFARBE,WBBDPART,WBBLP,  SUM(WBBISTKLG) AS MTR,SUM(1) AS PCNUM,'' AS WBEWBUCHUHR   FROM WBBST WHERE 1=2  GROUP BY WBBART,WBBVAR,WBBFARBE,WBBDPART,WBBLP ";
            dsResult = m_Data.Connect2Proxy(orlReadCommand);

            if (dsResult.Tables.Count > 0)
            {
                // Renamed so the table sits in setUI as WBBEW, the name DataSet.Merge matches on
                // when LoadWBBEW's rows arrive.
                dsResult.Tables[0].TableName = "WBBEW";
                foreach (DataTable dt in dsResult.Tables)
                {
                    setUI = m_Data.ImportDataTable(setUI, dt);
                }
            }

            orlReadCommand.CommandText = " SELECT '' AS FACTORY,WBBART,WBBVAR,WBBFARBE,WBBDPART,WBBLP,  WBBISTKLG,WBBSTKNR,'' AS WBEWBUCHUHR,WBBERLKZ  FROM WBBST WHERE 1=2 ";

            dsResult = m_Data.Connect2Proxy(orlReadCommand);
            if (dsResult.Tables.Count > 0)
            {
                dsResult.Tables[0].TableName = "WBBST";
                foreach (DataTable dt in dsResult.Tables)
                {
                    setUI = m_Data.ImportDataTable(setUI, dt);
                }
            }
            setUI.AcceptChanges();
            WBBEWDataGrid.DataContext = setUI;
        }
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {

        }
        /// <summary>
        /// Clears every table except WBBEW first, so the detail list is empty when nothing is added
        /// to the selection and never shows the previous summary's pieces; failures are logged and
        /// leave it empty.
        /// </summary>
        private void MainDataGrid_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            foreach (DataTable dt in setUI.Tables)
            {
                if (dt.TableName != "WBBEW")
                {
                    dt.Clear();
                }
            }
            setUI.AcceptChanges();

           
            try
            {
                if (e.AddedItems.Count == 0) return;

                DataRowView dv = e.AddedItems[0] as DataRowView;
                dwABPOS = dv.Row;
                txtFACTORY.Text = dwABPOS["FACTORY"].ToString();
                // Each part is trimmed, then joined in the order WBBART-WBBFARBE-WBBVAR, e.g.
                // 'A100 ', 'RED', '01' gives 'A100-RED-01'; the report prints this text and names
                // its sheet with it.
                txtArticle.Text = dwABPOS["WBBART"].ToString().Trim()+"-"+dwABPOS["WBBFARBE"].ToString().Trim() + "-"+dwABPOS["WBBVAR"].ToString().Trim();
                txtBATCHNO.Text = dwABPOS["WBBDPART"].ToString().Trim();
                ReloadWBBST(dwABPOS);
            }
            catch (Exception ex)
            {
                Tracer.Error(ex.StackTrace, ex);
            }
            
        }
        /// <summary>
        /// The row is added to a clone of WBBST, so it has the columns but is never shown; it only
        /// carries the summary's keys to GetWBBST. A checked txtERLKZ sends J, which also limits
        /// the pieces to the summary's AM or PM half; N ignores the time.
        /// </summary>
        private void ReloadWBBST(DataRow dwABPOS)
        {
            dwWBBST = setUI.Tables["WBBST"].Clone().Rows.Add();

            dwWBBST["FACTORY"] = dwABPOS["FACTORY"];
            dwWBBST["WBBLP"] =dwABPOS["WBBLP"];
            dwWBBST["WBBART"] = dwABPOS["WBBART"];
            dwWBBST["WBBVAR"] = dwABPOS["WBBVAR"];
            dwWBBST["WBBFARBE"] = dwABPOS["WBBFARBE"];
            dwWBBST["WBBDPART"] = dwABPOS["WBBDPART"];
            dwWBBST["WBEWBUCHUHR"] = dwABPOS["WBEWBUCHUHR"];
            if (txtERLKZ.IsChecked.Value)
            {
                dwWBBST["WBBERLKZ"] = "J";
            }
            else
            {
                dwWBBST["WBBERLKZ"] = "N";
            }
           

            DataSet ds = m_Data.GetWBBST(dwWBBST);

            // Merge appends rows, so without this Clear the pieces of an earlier query would
            // remain.
            setUI.Tables["WBBST"].Clear();
            setUI.Merge(ds);
            listWBBST.DataContext = setUI;

        }
        private void btnQuery_Click(object sender, EventArgs e)
        {
            string PrintType = "JustExcel";
            GenerateReport(PrintType);
        }
        /// <summary>
        /// The report constructor reads ARTICLE, FACTORY and WBBDPART from the dictionary, so they
        /// are written before it is built. It prints setUI's WBBST rows as they stand, not a new
        /// query, and errors are only logged.
        /// </summary>
        private void GenerateReport(string PrintType)
        {
            try
            {
                dicParamater["ARTICLE"] = txtArticle.Text;
                dicParamater["FACTORY"] = txtFACTORY.Text;
                dicParamater["WBBDPART"] = txtBATCHNO.Text;
                
                m_DataX = new GDELIVERYData(dicParamater);
                m_DataX.OracleDB = OracleDB;
                m_DataX.proxy = proxy;
                
                m_rpt = new GDELIVERYReport(dicParamater);
                m_rpt.dsSource = setUI;    
                m_rpt.PrintType = PrintType;
                m_rpt.exAgent = m_DataX.exAgent;
                m_rpt.GetGDELIVERYReport("EXCEL");

            }
            catch (Exception ex)
            {
                Tracer.Error(ex.StackTrace, ex);
            }
        }
        /// <summary>
        /// Rebuilds the empty tables, clears every row in setUI, including the detail, then merges
        /// LoadWBBEW's rows into WBBEW. LoadWBBEW returns an empty DataSet on failure, so the grid
        /// then shows no rows.
        /// </summary>
        private void btnUpdate_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                using (new LongOperation(this, "读取符合条件的记录"))
                {
                    DataSet ds = new DataSet();
                    InitDataBinding();
                    ds = m_Data.LoadWBBEW();
                    setUI.Clear();
                    setUI.Merge(ds);
                    WBBEWDataGrid.DataContext = setUI;
                }
            }
            catch (Exception ex)
            {
                Tracer.Error(ex.StackTrace, ex);
            }
        }
        /// <summary>
        /// DirectPrint prints the sheet before it is saved; the query button's JustExcel only
        /// saves.
        /// </summary>
        private void btnPrint_Click(object sender, RoutedEventArgs e)
        {
            string PrintType = "DirectPrint";
            GenerateReport(PrintType);
        }
    }
}

#pragma warning restore 1591
