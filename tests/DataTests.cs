/*
 * Checks the data side of the delivery-note screen against the test database. The Warehouse
 * fixture empties and refills three tables once for the class, and each test wires GDELIVERYData
 * from Program.Parameters as the screen does. Query first gives the WBBEW table its columns with a
 * WHERE 1=2 query, then merges the loaded rows into it. The roll test picks one group from that
 * result. Logged captures what Tracer.Error writes, and ReportTests uses it as well.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.OracleClient;
using System.IO;
using System.Linq;
using System.Text;
using MySqlConnector;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace WPFExcelReport.Tests
{
    /// <summary>Today's and yesterday's issues of three factories in the database stand-in; two share place A1.</summary>
    public class Warehouse
    {
        /// <summary>
        /// The three DELETEs make every run start from exactly these rows, whatever an earlier run
        /// left behind.
        /// </summary>
        public Warehouse()
        {
            // Dates are stored as yyyyMMdd text, so R4, dated one day earlier, is the only roll
            // outside today.
            string today = DateTime.Today.ToString("yyyyMMdd");
            Exec("DELETE FROM WBBEW"); Exec("DELETE FROM WBBST"); Exec("DELETE FROM LAGPL");
            // Places A1 and B1 of site 01 and A1 of site 02 get factory names. R1 and R7 both lie
            // at A1, so only their site tells them apart.
            Exec("INSERT INTO LAGPL VALUES ('00','01','HZ','A1',@p0,'1','H')", Gb2312("一分厂坯布仓"));
            Exec("INSERT INTO LAGPL VALUES ('00','01','HZ','B1',@p0,'1','H')", Gb2312("二分厂坯布仓"));
            Exec("INSERT INTO LAGPL VALUES ('00','02','HZ','A1',@p0,'1','H')", Gb2312("三分厂坯布仓"));
            // The greige-store place P1 that every booking 20 in Issue points to.
            Exec("INSERT INTO LAGPL VALUES ('00','01','PB','P1','PB','2','L')");
            // Lengths are thousandths of the metres the tests expect: R1 and R2 give 125400 +
            // 100000 = 225400, which is read back as 225.4. R1, R2 and R3 are booked at what the
            // query test calls 0930, 1200 and 1201.
            Issue(1, "R1", "A100", "A1", 125400, today, 9300000, "YY04");
            Issue(2, "R2", "A100", "A1", 100000, today, 12000000, "YY04");
            Issue(3, "R3", "A100", "A1", 50000, today, 12010000, "YY04");
            // Left out of today's query because its date is yesterday.
            Issue(4, "R4", "A100", "A1", 70000, DateTime.Today.AddDays(-1).ToString("yyyyMMdd"), 10000000, "YY04");
            // Booked under YY05 instead of YY04, so it is also left out.
            Issue(5, "R5", "A100", "A1", 70000, today, 10000000, "YY05");
            Issue(6, "R6", "A200", "B1", 80000, today, 14300000, "YY04");
            // Same place A1 as R1, but site 02, so it falls to the third factory.
            Issue(7, "R7", "A100", "A1", 60000, today, 8000000, "YY04", "02");
        }

        /// <summary>
        /// Gives the name as its GB2312 bytes, each byte carried as one ISO-8859-1 character, so
        /// the column stores that byte sequence; the query test still expects the names back as
        /// written.
        /// </summary>
        static string Gb2312(string text)
        {
            return Encoding.GetEncoding("ISO-8859-1").GetString(Encoding.GetEncoding("gb2312").GetBytes(text));
        }

        /// <summary>A roll in the issue store (booking 21) with its booking from the greige store (20).</summary>
        static void Issue(int pos, string roll, string article, string place, int length, string date, int time, string fc, string site = "01")
        {
            // WBBST holds the roll itself with its length; its last value is 'N' for every roll.
            Exec("INSERT INTO WBBST VALUES ('00','01',1,@p0,@p1,'3','12','B1','HZ',@p2,@p3,@p4,'N')", pos, article, place, roll, length);
            // Booking 21 carries the site, place, code, date and time that the query filters and
            // groups on.
            Exec("INSERT INTO WBBEW VALUES ('00',2026,@p0,'01',1,@p1,'21',@p2,'HZ',@p3,@p4,'R',@p5,@p6)", "B" + pos, pos, site, place, fc, date, time);
            Exec("INSERT INTO WBBEW VALUES ('00',2026,@p0,'01',1,@p1,'20','01','PB','P1','YY04','R',@p2,@p3)", "B" + pos, pos, date, time);
        }

        static void Exec(string sql, params object[] values)
        {
            using (MySqlConnection connection = new MySqlConnection(ConfigurationManager.AppSettings["ReportDB"]))
            using (MySqlCommand command = new MySqlCommand(sql, connection))
            {
                // Values bind as @p0, @p1 and so on, in the order given; each statement opens its
                // own connection.
                for (int i = 0; i < values.Length; i++) command.Parameters.AddWithValue("@p" + i, values[i]);
                connection.Open();
                command.ExecuteNonQuery();
            }
        }
    }

    /// <summary>
    /// xUnit builds the Warehouse fixture once, before the first test of this class, and all the
    /// tests share it.
    /// </summary>
    public class DataTests : IClassFixture<Warehouse>
    {
        /// <summary>GDELIVERYData as GDELIVERY.SetUp wires it from the start's dictionary.</summary>
        static GDELIVERYData Data(Dictionary<string, object> dicParamater)
        {
            GDELIVERYData data = new GDELIVERYData();
            data.OracleDB = (OracleConnection)dicParamater["OracleDB"];
            data.proxy = (ObvezoReptServBLClient)dicParamater["proxy"];
            return data;
        }

        /// <summary>What InitDataBinding does with one of its WHERE 1=2 queries.</summary>
        static void Shape(GDELIVERYData data, DataSet setUI, string table, string sql)
        {
            // A WHERE 1=2 query returns no rows but keeps its columns, so only the columns reach
            // setUI. If the service fails, Connect2Proxy gives a DataSet without tables, and
            // Tables[0] then throws.
            OracleCommand command = data.OracleDB.CreateCommand();
            command.CommandText = sql;
            DataSet dsResult = data.Connect2Proxy(command);
            // The filled table comes back under the adapter's default name; renaming it makes the
            // merge in ImportDataTable land on the table of the same name in setUI.
            dsResult.Tables[0].TableName = table;
            data.ImportDataTable(setUI, dsResult.Tables[0]);
        }

        /// <summary>The query as btnUpdate_Click runs it, after InitDataBinding gave WBBEW its columns.</summary>
        static DataSet Query(GDELIVERYData data)
        {
            DataSet setUI = new DataSet();
            setUI.Tables.Add("WBBEW");
            Shape(data, setUI, "WBBEW", " SELECT  '' AS FACTORY,WBBART,WBBVAR,WBBFARBE,WBBDPART,WBBLP,  SUM(WBBISTKLG) AS MTR,SUM(1) AS PCNUM,'' AS WBEWBUCHUHR   FROM WBBST WHERE 1=2  GROUP BY WBBART,WBBVAR,WBBFARBE,WBBDPART,WBBLP ");
            Assert.Contains("PCNUM", setUI.Tables["WBBEW"].Columns.Cast<DataColumn>().Select(c => c.ColumnName));
            DataSet ds = data.LoadWBBEW();
            // Clear drops only the rows, so the columns set up above stay for the loaded rows to
            // merge into.
            setUI.Clear();
            setUI.Merge(ds);
            return setUI;
        }

        [Fact]
        public void Start_GivesWhatSetUpAndTheReportRead()
        {
            // The casts and keys of GDELIVERY.SetUp and of GDELIVERYReport's constructor.
            Dictionary<string, object> dicParamater = Program.Parameters();
            // dsParamaters must be a DataSet and OracleDB an OracleConnection, matching the casts
            // in SetUp; a wrong type fails here rather than on screen.
            Assert.IsType<DataSet>(dicParamater["dsParamaters"]);
            Data(dicParamater).OracleDB.CreateCommand();
            // The three keys that Program.Parameters leaves out are added empty before the report
            // is built.
            dicParamater["ARTICLE"] = dicParamater["FACTORY"] = dicParamater["WBBDPART"] = "";
            new GDELIVERYReport(dicParamater);
            // Throws when the ExcelFile setting names no file in the program's folder.
            new ExcelAgent().Open((string)dicParamater["ExcelFile"]);
        }

        [Fact]
        public void Query_GroupsTodaysIssuesByFactoryArticleAndHalfDay()
        {
            DataTable wbbew = Query(Data(Program.Parameters())).Tables["WBBEW"];
            string[] rows = wbbew.Rows.Cast<DataRow>()
                .Select(r => string.Join("|", r["FACTORY"], r["WBBART"], r["WBBLP"], r["WBEWBUCHUHR"], Convert.ToDouble(r["MTR"]), r["PCNUM"]))
                .OrderBy(r => r).ToArray();
            // 0930 and exactly 1200 are AM, 1201 is PM; yesterday's roll and the one booked under YY05 are left out.
            Assert.Equal(new[] { "一分厂|A100|A1|AM|225.4|2", "一分厂|A100|A1|PM|50|1", "三分厂|A100|A1|AM|60|1", "二分厂|A200|B1|PM|80|1" }, rows);
        }

        [Fact]
        public void Rolls_OfTheGroup_AllOrOnlyThoseOfItsHalfDay()
        {
            GDELIVERYData data = Data(Program.Parameters());
            DataSet setUI = Query(data);
            setUI.Tables.Add("WBBST");
            Shape(data, setUI, "WBBST", " SELECT '' AS FACTORY,WBBART,WBBVAR,WBBFARBE,WBBDPART,WBBLP,  WBBISTKLG,WBBSTKNR,'' AS WBEWBUCHUHR,WBBERLKZ  FROM WBBST WHERE 1=2 ");
            DataRow dwABPOS = setUI.Tables["WBBEW"].Select("FACTORY = '一分厂' AND WBBART = 'A100' AND WBEWBUCHUHR = 'AM'")[0];
            Func<string, string[]> rolls = erlkz =>
            {
                // As ReloadWBBST builds its parameter row from the selected group.
                DataRow dwWBBST = setUI.Tables["WBBST"].Clone().Rows.Add();
                // The parameter row comes from a clone of the table, so it has the columns but
                // never joins setUI's rows.
                foreach (string column in new[] { "FACTORY", "WBBLP", "WBBART", "WBBVAR", "WBBFARBE", "WBBDPART", "WBEWBUCHUHR" })
                    dwWBBST[column] = dwABPOS[column];
                // 'N' asks for every roll of the group and 'J' only for those of its half-day, so
                // R3, booked at 1201, drops out under 'J'.
                dwWBBST["WBBERLKZ"] = erlkz;
                DataSet ds = data.GetWBBST(dwWBBST);
                setUI.Tables["WBBST"].Clear();
                // The WBBST columns set up above have no MTR; Merge, with its default
                // MissingSchemaAction.Add, adds MTR from GetWBBST's result.
                setUI.Merge(ds);
                // R7, which shares place A1 but belongs to site 02, must not appear here.
                Assert.All(setUI.Tables["WBBST"].Rows.Cast<DataRow>(), r => Assert.Equal("一分厂", r["FACTORY"]));
                return setUI.Tables["WBBST"].Rows.Cast<DataRow>().Select(r => r["WBBSTKNR"] + "=" + Convert.ToDouble(r["MTR"])).OrderBy(r => r).ToArray();
            };
            Assert.Equal(new[] { "R1=125.4", "R2=100", "R3=50" }, rolls("N"));
            Assert.Equal(new[] { "R1=125.4", "R2=100" }, rolls("J"));
        }

        [Fact]
        public void Query_DatabaseUnreachable_LogsAndGivesEmptyDataSet()
        {
            GDELIVERYData data = Data(Program.Parameters());
            // Nothing answers on port 1, so the connection fails inside Connect2Proxy, which logs
            // through Tracer.Error and returns an empty DataSet.
            data.proxy = new ObvezoReptServBLClient("Server=localhost;Port=1;Database=obvezo;User ID=report;Password=report");
            Assert.Contains("ERROR", Logged(() => Assert.Empty(data.LoadWBBEW().Tables)));
        }

        /// <summary>What Tracer.Error wrote while the action ran.</summary>
        internal static string Logged(Action action)
        {
            StringWriter log = new StringWriter();
            TextWriter error = Console.Error;
            // Console.Error is global, so the original writer is put back in finally even when the
            // action throws, as it does under Assert.Throws in ReportTests. Parallel tests would
            // capture each other's output here, so the assembly runs them one at a time.
            Console.SetError(log);
            try
            {
                action();
            }
            finally
            {
                Console.SetError(error);
            }
            return log.ToString();
        }
    }
}
