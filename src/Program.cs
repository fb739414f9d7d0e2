using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.OracleClient;
using System.Windows;

namespace WPFExcelReport
{
    /// <summary>
    /// The start: does what the host of this document does, with the settings of App.config.
    /// </summary>
    public static class Program
    {
        [STAThread]
        public static void Main()
        {
            GDELIVERY document = new GDELIVERY();
            document.SetUp(Parameters());
            new Application().Run(new Window { Title = document.Name, Content = document });
        }

        /// <summary>The dictionary that GDELIVERY.SetUp and GDELIVERYReport's constructor read.</summary>
        public static Dictionary<string, object> Parameters()
        {
            Dictionary<string, object> dicParamater = new Dictionary<string, object>();
            dicParamater["OracleDB"] = new OracleConnection();
            dicParamater["dsParamaters"] = new DataSet();
            dicParamater["proxy"] = new ObvezoReptServBLClient(ConfigurationManager.AppSettings["ReportDB"]);
            foreach (string key in new[] { "DocType", "Company", "ExcelFile" })
            {
                dicParamater[key] = ConfigurationManager.AppSettings[key];
            }
            return dicParamater;
        }
    }
}
