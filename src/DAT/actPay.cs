/*
 * Writes approval fields from a DataRow onto the matching actPay row in data source B, keyed by
 * year, number, pay year and pay number.
 */
using System.Data;

namespace DB.WebService.DAT
{
    public class actPay
    {
        //資料列沒有資料來源代碼，寫入 B
        public int UpdateactPayData(DataRow row)
        {
            // Both dates go through ToDate, so unparsable date text is stored as NULL.
            return DBHelper.Execute("B",
                "UPDATE actPay SET acpPassFlag=@p4,acpPassDate=@p5,acpPassMoney=@p6,acpPassMemo=@p7,acpPassDTime=@p8,acpPassUser=@p9 WHERE acmYear=@p0 AND acmNo=@p1 AND acpPayYear=@p2 AND acpPayNo=@p3",
                row["acmYear"], row["acmNo"], row["acpPayYear"], row["acpPayNo"], row["acpPassFlag"], DBHelper.ToDate(row["acpPassDate"]),
                row["acpPassMoney"], row["acpPassMemo"], DBHelper.ToDate(row["acpPassDTime"]), row["acpPassUser"]);
        }
    }
}
