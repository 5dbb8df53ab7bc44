/*
 * Updates, deletes and reads actMain rows through DBHelper, each addressed by acmYear, acmWordNum
 * and acmNo1. UpdateactMainData2 instead writes approval fields from a DataRow, using the row's
 * own data source.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace DB.WebService.DAT
{
    public class actMain
    {
        const string KeyWhere = " WHERE acmYear=@p0 AND acmWordNum=@p1 AND acmNo1=@p2";

        //key =更新欄位，object=更新值(null 寫入 NULL)
        public int UpdateData(Dictionary<string, object> cols, int acmYear, string acmWordNum, string DBselect, int acmNo1)
        {
            // An empty dictionary would leave nothing after SET, so no statement is run and 0 is
            // returned.
            if (cols.Count == 0)
                return 0;
            // Set columns are numbered after the key: keys {acmPassFlag, acmPassUser} give
            // acmPassFlag=@p3,acmPassUser=@p4, matching the values appended after the three key
            // values.
            string sets = string.Join(",", cols.Keys.Select((col, i) => col + "=@p" + (i + 3)));
            object[] values = new object[] { acmYear, acmWordNum, acmNo1 }.Concat(cols.Values).ToArray();
            return DBHelper.Execute(DBselect, "UPDATE actMain SET " + sets + KeyWhere, values);
        }

        public int DeleteData(int acmYear, string acmWordNum, string DBselect, int acmNo1)
        {
            return DBHelper.Execute(DBselect, "DELETE FROM actMain" + KeyWhere, acmYear, acmWordNum, acmNo1);
        }

        //acmMoney=請購金額，TotalMoney=同 acmYear、acmNo 的 actPay 核准金額合計
        public DataTable checkData(Dictionary<string, object> cols, int acmYear, string acmWordNum, string DBselect, int acmNo1)
        {
            // IFNULL makes the total 0 when no actPay row matches the case's acmYear and acmNo.
            return DBHelper.Query(DBselect, "SELECT acmMoney, (SELECT IFNULL(SUM(p.acpPassMoney),0) FROM actPay p WHERE p.acmYear=m.acmYear AND p.acmNo=m.acmNo) AS TotalMoney FROM actMain m" + KeyWhere, acmYear, acmWordNum, acmNo1);
        }

        public int UpdateactMainData2(DataRow row)
        {
            // The data source name comes from the row's acmDataSour column, and the WHERE has no
            // acmNo1, so every acmNo1 under that year and word number is updated.
            return DBHelper.Execute(row["acmDataSour"].ToString(),
                "UPDATE actMain SET acmPassFlag=@p2,acmPassDate=@p3,acmPassDtime=@p4,acmPassUser=@p5 WHERE acmYear=@p0 AND acmWordNum=@p1",
                row["acmYear"], row["acmWordNum"], row["acmPassFlag"], DBHelper.ToDate(row["acmPassDate"]), DBHelper.ToDate(row["acmPassDTime"]), row["acmPassUser"]);
        }
    }
}
