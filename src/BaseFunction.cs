using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OracleClient;
using ReflectionStudio.Core.Events;

namespace WPFExcelReport
{
    /// <summary>
    /// Base of the data classes: runs their commands through the report service.
    /// </summary>
    public class BaseFunction
    {
        public OracleConnection OracleDB;
        public ObvezoReptServBLClient proxy;
        public OracleCommand orlReadCommand;
        public ExcelAgent exAgent;

        public BaseFunction()
        {
        }

        /// <summary>Also creates the Excel agent that the report writes through.</summary>
        public BaseFunction(Dictionary<string, object> dicParamater)
        {
            exAgent = new ExcelAgent();
        }

        /// <summary>
        /// Hands the command's text and parameters to the report service; a failure is logged and an
        /// empty DataSet is returned.
        /// </summary>
        public DataSet Connect2Proxy(OracleCommand command)
        {
            try
            {
                Dictionary<string, object> parameters = new Dictionary<string, object>();
                foreach (OracleParameter parameter in command.Parameters)
                {
                    parameters[parameter.ParameterName] = parameter.Value;
                }
                return proxy.ExecuteSQL(command.CommandText, parameters);
            }
            catch (Exception ex)
            {
                Tracer.Error(ex.StackTrace, ex);
                return new DataSet();
            }
        }

        /// <summary>Gives the table of the same name in ds the columns of dt, adding the table if needed.</summary>
        public DataSet ImportDataTable(DataSet ds, DataTable dt)
        {
            ds.Merge(dt, false, MissingSchemaAction.Add);
            return ds;
        }
    }
}
