using System.Collections.Generic;
using System.Data;

namespace WPFExcelReport
{
    /// <summary>
    /// Base of the reports: the data they print and the Excel agent they write through.
    /// </summary>
    public class BaseReport
    {
        public ExcelAgent exAgent;
        public DataSet dsSource;

        public BaseReport()
        {
        }

        public BaseReport(Dictionary<string, object> dicParamater)
        {
        }
    }
}
