/*
 * Copies every row of a DataTable into the named table through DBHelper.Execute, one INSERT per
 * row, taking the column list from the DataTable's own column names.
 */
using System.Data;
using System.Linq;

namespace DB.WebService.DAT
{
    public class BPMHistoryList
    {
        //data 的欄位名稱即資料表欄位，每列寫入一筆，回傳寫入筆數
        public int InsertData(string table, DataTable data, string DBselect)
        {
            string[] cols = data.Columns.Cast<DataColumn>().Select(col => col.ColumnName).ToArray();
            // Placeholders follow column order: for columns A,B the text is INSERT INTO t (A,B)
            // VALUES (@p0,@p1), and ItemArray fills @p0, @p1 in that same order.
            string sql = "INSERT INTO " + table + " (" + string.Join(",", cols) + ") VALUES (" + string.Join(",", cols.Select((col, i) => "@p" + i)) + ")";
            int count = 0;
            foreach (DataRow row in data.Rows)
                count += DBHelper.Execute(DBselect, sql, row.ItemArray);
            return count;
        }
    }
}
