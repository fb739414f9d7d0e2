// Stand-in for the client of the report service, which runs the program's Oracle SQL on the warehouse
// database. Here the SQL runs unchanged on MariaDB started with --sql-mode=ORACLE (see start-services.sh);
// only the :NAME placeholders become MySqlConnector's @NAME.
using System.Collections.Generic;
using System.Data;
using System.Text.RegularExpressions;
using MySqlConnector;

namespace WPFExcelReport
{
    public class ObvezoReptServBLClient
    {
        private readonly string connectionString;

        public ObvezoReptServBLClient(string connectionString)
        {
            this.connectionString = connectionString;
        }

        /// <summary>Runs the query with its parameters bound by name; the result keeps its columns when no row comes back.</summary>
        public DataSet ExecuteSQL(string sql, Dictionary<string, object> parameters)
        {
            DataSet ds = new DataSet();
            using (MySqlConnection connection = new MySqlConnection(connectionString))
            using (MySqlCommand command = new MySqlCommand(Regex.Replace(sql, @":(\w+)", "@$1"), connection))
            {
                foreach (KeyValuePair<string, object> parameter in parameters)
                {
                    command.Parameters.AddWithValue("@" + parameter.Key, parameter.Value);
                }
                new MySqlDataAdapter(command).Fill(ds);
            }
            return ds;
        }
    }
}
