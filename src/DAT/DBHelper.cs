/*
 * Runs parameterized MySQL statements against a connection string picked by name from the
 * application config. OpenCommand builds the command, binds positional values and opens the
 * connection. Execute and Query each use that command once and dispose both the command and its
 * connection. ToDate turns date text back into a DateTime for date columns.
 */
using MyLibrary;
using MySqlConnector;
using System;
using System.Configuration;
using System.Data;

namespace DB.WebService.DAT
{
    //依資料來源代碼(DBselect)取 Web.config 同名的連線字串，SQL 參數依序為 @p0、@p1…
    public static class DBHelper
    {
        static MySqlCommand OpenCommand(string DBselect, string sql, object[] values)
        {
            MySqlCommand cmd = new MySqlCommand(sql, new MySqlConnection(ConfigurationManager.ConnectionStrings[DBselect].ConnectionString));
            for (int i = 0; i < values.Length; i++)
                cmd.Parameters.AddWithValue("@p" + i, values[i] ?? DBNull.Value);
            // The connection is already open when returned, so the caller owns it and must dispose
            // it, as Execute and Query do with a using on cmd.Connection.
            cmd.Connection.Open();
            return cmd;
        }

        public static int Execute(string DBselect, string sql, params object[] values)
        {
            using (MySqlCommand cmd = OpenCommand(DBselect, sql, values))
            using (cmd.Connection)
                return cmd.ExecuteNonQuery();
        }

        public static DataTable Query(string DBselect, string sql, params object[] values)
        {
            DataTable tmpData = new DataTable();
            using (MySqlCommand cmd = OpenCommand(DBselect, sql, values))
            using (cmd.Connection)
            using (MySqlDataReader reader = cmd.ExecuteReader())
                tmpData.Load(reader);
            return tmpData;
        }

        //json來回後的日期是文字，轉回日期才能寫入日期欄位
        public static object ToDate(object value)
        {
            DateTime tmpDatetime;
            // Text that does not parse becomes DBNull, so a bad date is stored as NULL rather than
            // failing the statement.
            return value.ToString().IsValidDate(out tmpDatetime) ? (object)tmpDatetime : DBNull.Value;
        }
    }
}
