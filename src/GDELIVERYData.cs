/*
 * Runs the window's two Oracle queries through Connect2Proxy and returns the results as DataSets.
 * LoadWBBEW gives one row per article key, LPBEZ and AM/PM half, and GetWBBST lists the single
 * pieces behind one such row, filtered by keys the window copies from it. Both keep only today's
 * WBEWBS 21 postings with WBEWLB and WBBLB HZ that pair with a WBEWBS 20 posting of the same
 * document outside HZ. FACTORY holds GB2312 bytes read as Latin-1, so both methods decode it on
 * the way out.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OracleClient;
using System.Text;
using ReflectionStudio.Core.Events;

namespace WPFExcelReport
{
     public class GDELIVERYData : BaseFunction
    {
        private Byte[] b;
        private String value; 
        #region 构造
        public GDELIVERYData() : base()
        {
        }
        public GDELIVERYData(Dictionary<string, object> DicGlobalPara)
            : base(DicGlobalPara)
        { }
        #endregion

        /// <summary>
        /// Reads WBBART, WBBVAR, WBBFARBE, WBBLP, WBBDPART, FACTORY, WBBERLKZ and WBEWBUCHUHR from
        /// the row. On error it logs and returns an empty DataSet instead of throwing.
        /// </summary>
        public DataSet GetWBBST(DataRow dwWBBST)
        {

            string cTable = "WBBST";

            DataSet dsReturn = new DataSet();
            DataSet dsProxy = new DataSet();

            try
            {
                orlReadCommand = OracleDB.CreateCommand();
                // WBEWBUCHUHR loses its last four characters, is left-padded to four and compared
                // as text: '14302500' gives '1430' and PM, '9302500' gives '0930' and AM, and
                // '1200' itself is AM. FACTORY is LPBEZ cut by six characters of its trimmed
                // length. W1 and C1 only filter: a matching year, BELEG, RWLFD and POS with
                // LPSTUFE 2 and LPLBKZ L. MTR is WBBISTKLG*0.001, so 25340 gives 25.34.
                orlReadCommand.CommandText = "SELECT /* +FIRST_ROWS*/  (CASE WHEN lpad(substr(W.WBEWBUCHUHR,1,length(W.WBEWBUCHUHR)-4),4,'0')>'1200'  THEN 'PM' ELSE 'AM' END) AS WBEWBUCHUHR,   SUBSTR(C.LPBEZ,1,LENGTH(TRIM(C.LPBEZ))-6) AS FACTORY,  B.WBBART,B.WBBVAR,B.WBBFARBE,B.WBBDPART,B.WBBLP,  B.WBBISTKLG*0.001 AS MTR,B.WBBSTKNR  FROM WBBEW W, WBBST B, LAGPL C,WBBEW W1,LAGPL C1  WHERE W.WBEWMANDANT = B.WBBMANDANT  AND W.WBEWRWKRS = B.WBBRWKRS   AND W.WBEWRWLFD = B.WBBRWLFD  AND W.WBEWPOS = B.WBBPOS   AND W.WBEWMANDANT = C.LPMANDANT  AND W.WBEWLO = C.LPLO   AND W.WBEWLB = C.LPLB  AND W.WBEWLP = C.LPPLATZ   AND W.WBEWMANDANT = W1.WBEWMANDANT  AND W.WBEWJJJJ = W1.WBEWJJJJ   AND W.WBEWBELEG = W1.WBEWBELEG  AND W.WBEWRWLFD = W1.WBEWRWLFD   AND W.WBEWPOS = W1.WBEWPOS  AND W1.WBEWMANDANT = C1.LPMANDANT   AND W1.WBEWLO = C1.LPLO  AND W1.WBEWLB = C1.LPLB   AND C1.LPSTUFE = '2'  AND C1.LPLBKZ = 'L' AND W1.WBEWBS = '20'   AND W1.WBEWLB <> 'HZ' AND trim(W.WBEWFC) = 'YY04'  AND W.WBEWWAKZ = 'R' " +
                                     "  AND W.WBEWLB = 'HZ' AND B.WBBLB = 'HZ'   AND B.WBBART = :WBBART AND B.WBBVAR = :WBBVAR AND B.WBBFARBE = :WBBFARBE " +
                                     "  AND B.WBBLP = :WBBLP AND B.WBBDPART = :WBBDPART AND TRIM(SUBSTR(C.LPBEZ,1,LENGTH(TRIM(C.LPBEZ))-6)) = :FACTORY " +
                                     "  AND ((:WBBERLKZ = 'J' AND (CASE WHEN lpad(substr(W.WBEWBUCHUHR,1,length(W.WBEWBUCHUHR)-4),4,'0')>'1200'  THEN 'PM' ELSE 'AM' END) = :WBEWBUCHUHR) OR :WBBERLKZ = 'N')" +
                                     "   AND W.WBEWBS = '21' AND W.WBEWBUCHDAT = TO_CHAR(SYSDATE,'YYYYMMDD') ";
                orlReadCommand.Parameters.Add("WBBART", OracleType.NVarChar).Value = dwWBBST["WBBART"].ToString();
                orlReadCommand.Parameters.Add("WBBVAR", OracleType.NVarChar).Value = dwWBBST["WBBVAR"].ToString();
                orlReadCommand.Parameters.Add("WBBFARBE", OracleType.NVarChar).Value = dwWBBST["WBBFARBE"].ToString();
                orlReadCommand.Parameters.Add("WBBLP", OracleType.NVarChar).Value = dwWBBST["WBBLP"].ToString();
                orlReadCommand.Parameters.Add("WBBDPART", OracleType.NVarChar).Value = dwWBBST["WBBDPART"].ToString();
                // FACTORY comes decoded from the grid; encoded back to GB2312 bytes read as Latin-1, as LPBEZ is stored.
                orlReadCommand.Parameters.Add("FACTORY", OracleType.NVarChar).Value = System.Text.Encoding.GetEncoding("ISO-8859-1").GetString(System.Text.Encoding.GetEncoding("gb2312").GetBytes(dwWBBST["FACTORY"].ToString()));
                // With J the row's AM/PM must equal WBEWBUCHUHR; with N that clause holds for
                // every row. The parameter is bound once though it appears twice.
                orlReadCommand.Parameters.Add("WBBERLKZ", OracleType.NVarChar).Value = dwWBBST["WBBERLKZ"].ToString();
                orlReadCommand.Parameters.Add("WBEWBUCHUHR", OracleType.NVarChar).Value = dwWBBST["WBEWBUCHUHR"].ToString();
               
                dsProxy = Connect2Proxy(orlReadCommand);
                if (dsProxy.Tables.Count > 0)
                {
                    // Named WBBST so the window's Merge puts these rows into its detail table.
                    dsProxy.Tables[0].TableName = cTable;
                    String drColumn;
                    foreach (DataRow dr in dsProxy.Tables[cTable].Rows)
                    {
                        drColumn = "FACTORY";
                        //转换值  
                        this.b = System.Text.Encoding.GetEncoding("ISO-8859-1").GetBytes(dr[drColumn].ToString());
                        this.value = System.Text.Encoding.GetEncoding("gb2312").GetString(this.b);
                        //返回转换值  
                        dr[drColumn] = this.value;
                    }
                }
                dsReturn.Merge(dsProxy);
            }
            catch (Exception ex)
            {
                Tracer.Error(ex.StackTrace, ex);
            }
            return dsReturn;
        }

        /// <summary>
        /// Groups by article keys, full LPBEZ and AM/PM: MTR sums WBBISTKLG*0.001 and PCNUM counts
        /// pieces, so 25340, 30000 and 24660 give MTR 80 and PCNUM 3. Grouping on LPBEZ means two
        /// values differing only in their last six characters give two rows with one FACTORY.
        /// Errors are logged and an empty DataSet returned.
        /// </summary>
        public DataSet LoadWBBEW()
        {
            DataSet setUI = new DataSet();
            DataSet ds = new DataSet();

            try
            {
                orlReadCommand = OracleDB.CreateCommand();
                orlReadCommand.CommandText = "SELECT /* +FIRST_ROWS*/   (CASE WHEN lpad(substr(W.WBEWBUCHUHR,1,length(W.WBEWBUCHUHR)-4),4,'0')>'1200'  THEN 'PM' ELSE 'AM' END) AS WBEWBUCHUHR,   SUBSTR(C.LPBEZ,1,LENGTH(TRIM(C.LPBEZ))-6) AS FACTORY,  B.WBBART,B.WBBVAR,B.WBBFARBE,B.WBBDPART,B.WBBLP,  SUM(B.WBBISTKLG*0.001) AS MTR,SUM(1) AS PCNUM  FROM WBBEW W, WBBST B, LAGPL C,WBBEW W1,LAGPL C1  WHERE W.WBEWMANDANT = B.WBBMANDANT  AND W.WBEWRWKRS = B.WBBRWKRS   AND W.WBEWRWLFD = B.WBBRWLFD  AND W.WBEWPOS = B.WBBPOS   AND W.WBEWMANDANT = C.LPMANDANT  AND W.WBEWLO = C.LPLO   AND W.WBEWLB = C.LPLB  AND W.WBEWLP = C.LPPLATZ   AND W.WBEWMANDANT = W1.WBEWMANDANT  AND W.WBEWJJJJ = W1.WBEWJJJJ   AND W.WBEWBELEG = W1.WBEWBELEG  AND W.WBEWRWLFD = W1.WBEWRWLFD   AND W.WBEWPOS = W1.WBEWPOS  AND W1.WBEWMANDANT = C1.LPMANDANT   AND W1.WBEWLO = C1.LPLO  AND W1.WBEWLB = C1.LPLB   AND C1.LPSTUFE = '2'  AND C1.LPLBKZ = 'L' AND W1.WBEWBS = '20'   AND W1.WBEWLB <> 'HZ' AND trim(W.WBEWFC) = 'YY04'  AND W.WBEWWAKZ = 'R' " +
                                     "  AND W.WBEWLB = 'HZ' AND B.WBBLB = 'HZ'   AND W.WBEWBS = '21' AND W.WBEWBUCHDAT = TO_CHAR(SYSDATE,'YYYYMMDD')" +
                                     "  GROUP BY B.WBBART,B.WBBVAR,B.WBBFARBE,B.WBBDPART,B.WBBLP,C.LPBEZ," +
                                     "  (CASE WHEN lpad(substr(W.WBEWBUCHUHR,1,length(W.WBEWBUCHUHR)-4),4,'0')>'1200'  THEN 'PM' ELSE 'AM' END) ";
                ds = Connect2Proxy(orlReadCommand);
                if (ds.Tables.Count > 0)
                {
                    // Named WBBEW so the window's Merge fills its summary table.
                    ds.Tables[0].TableName = "WBBEW";
                    Byte[] b;
                    String value,drColumn;
                    foreach (DataRow dr in ds.Tables[0].Rows)
                    {
                        drColumn = "FACTORY";
                        //转换值  
                        b = System.Text.Encoding.GetEncoding("ISO-8859-1").GetBytes(dr[drColumn].ToString().Trim());
                        value = System.Text.Encoding.GetEncoding("gb2312").GetString(b);
                        //返回转换值  
                        dr[drColumn] = value;
                    }
                }
                setUI.Merge(ds);
            }
            catch (Exception ex)
            {
                Tracer.Error(ex.StackTrace, ex);
            }
            return setUI;
        }
     }
}
