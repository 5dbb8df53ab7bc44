/*
 * Exercises WebService1 against a live database: each test seeds its own rows in sources F and B
 * through DBHelper, calls a service method, deserializes the returned JSON ResultClass and checks
 * both its message and the stored rows. Commit builds the JSON form WSProcessCommit reads and
 * clears the bpm log first, so LogRows counts only that call's entries. Each SN is a letter
 * followed by the word number and acmNo1, such as F10400801-1 for the case seeded in F.
 */
using CysaNo;
using DB.WebService.DAT;
using Newtonsoft.Json;
using System;
using System.Data;
using System.Linq;
using Xunit;

// 需要 db/setup.sh 建好的 MariaDB；每個測試先清掉再寫入自己的資料
public class WebService1Tests
{
    static WebService1.ResultClass Commit(string password, string endFlag, string endStatus, string formType, string status, params string[] sns)
    {
        // Every SN shares the same handling fields, so one call can carry several rows; the
        // anonymous object's property names become the JSON keys.
        string data = JsonConvert.SerializeObject(sns.Select(sn => new { SN = sn, TaskID = "T1", StepID = "S1", NodeName = "決行", FormType = formType, HandleLeadTitle = "主任", HandleAccount = "u001", HandleDate = "2026/12/13 10:20:30", HandleStatus = status, HandleCommit = "同意", HandleEndFlag = endFlag, HandleEndStatus = endStatus }));
        // Clearing the log first makes LogRows count only what this call writes.
        DBHelper.Execute("B", "DELETE FROM WSProcessCommit_Log WHERE Account='bpm'");
        return JsonConvert.DeserializeObject<WebService1.ResultClass>(new WebService1().WSProcessCommit("bpm", password, data));
    }

    //F 的 actMain 案件 104-wordNum-1 (acmNo=wordNum)，旗標都設成 flag，actPay 核准金額 payMoney
    static void Seed(string wordNum, decimal acmMoney, int flag, decimal payMoney)
    {
        // The deletes and the insert run as one multi-statement command; @p2 sets acmPassFlag,
        // acmUnitPassFlag and BPMFlag together, and acmNo equals the word number.
        DBHelper.Execute("F", "DELETE FROM actMain WHERE acmWordNum=@p0; DELETE FROM BPMHistoryList WHERE acmWordNum=@p0; DELETE FROM actPay WHERE acmYear=104 AND acmNo=@p0;"
            + "INSERT INTO actMain (acmYear,acmWordNum,acmNo1,acmNo,acmMoney,acmPassFlag,acmUnitPassFlag,BPMFlag,acmPassUser,acmPassDate) VALUES (104,@p0,1,@p0,@p1,@p2,@p2,@p2,'old','2020-01-01')", wordNum, acmMoney, flag);
        // With payMoney 0 no actPay row exists, so checkData's summed total is 0.
        if (payMoney > 0)
            DBHelper.Execute("F", "INSERT INTO actPay (acmYear,acmNo,acpPayYear,acpPayNo,acpPassMoney) VALUES (104,@p0,104,1,@p1)", wordNum, payMoney);
    }

    static DataRow Row(string db, string sql, params object[] values)
    {
        // Rows[0] throws when the query returns no row, so callers depend on their seeded row
        // being present.
        return DBHelper.Query(db, sql, values).Rows[0];
    }

    static DataRow ActMain(string wordNum)
    {
        return Row("F", "SELECT * FROM actMain WHERE acmWordNum=@p0", wordNum);
    }

    static long History(string wordNum)
    {
        return Convert.ToInt64(Row("F", "SELECT COUNT(*) FROM BPMHistoryList WHERE acmWordNum=@p0", wordNum)[0]);
    }

    static long LogRows()
    {
        // Counts only bpm log rows whose Password column holds the asterisk text.
        return Convert.ToInt64(Row("B", "SELECT COUNT(*) FROM WSProcessCommit_Log WHERE Account='bpm' AND Password='******'")[0]);
    }

    [Fact]
    public void WSProcessCommit_ApprovingRow_UpdatesCaseSavesHistoryAndLogs()
    {
        Seed("10400801", 0, 0, 0);
        WebService1.ResultClass result = Commit("secret", "1", "1", "A1", "1", "F10400801-1");

        Assert.True(result.success, result.msg);
        Assert.Equal("1個資料列受影響", result.msg);
        DataRow row = ActMain("10400801");
        Assert.Equal(1, row["acmPassFlag"]);
        Assert.Equal("u001", row["acmPassUser"]);
        // acmPassDtime keeps the full HandleDate while acmPassDate keeps only its date part.
        Assert.Equal(new DateTime(2026, 12, 13, 10, 20, 30), row["acmPassDtime"]);
        Assert.Equal(new DateTime(2026, 12, 13), row["acmPassDate"]);
        Assert.Equal("F10400801-1", Row("F", "SELECT SN FROM BPMHistoryList WHERE acmWordNum='10400801' AND acmYear=104 AND acmNo1=1")[0]);
        // One call with one SN leaves two log rows.
        Assert.Equal(2, LogRows());
    }

    [Theory]
    [InlineData("10400802", 0, 0, "總金額為零，請先確認是否已登打資料")]
    [InlineData("10400803", 5000, 3000, "請購金額錯與總金額不符合，請確認")]
    [InlineData("10400804", 5000, 5000, "1個資料列受影響")]
    public void WSProcessCommit_A5UnitPass_ChecksTotals(string wordNum, decimal acmMoney, decimal payMoney, string msg)
    {
        Seed(wordNum, acmMoney, 0, payMoney);
        // End flag 0 with form type A5 takes the path that compares acmMoney with the actPay
        // total.
        WebService1.ResultClass result = Commit("secret", "0", "", "A5", "1", "F" + wordNum + "-1");

        // Trace: 0 against 0 fails with the zero-total message, 5000 against 3000 fails with the
        // mismatch message, and only 5000 against 5000 passes, sets acmUnitPassFlag to 1 and
        // writes one history row.
        bool passed = acmMoney == payMoney && payMoney > 0;
        Assert.Equal(passed, result.success);
        Assert.Equal(msg, result.msg);
        Assert.Equal(passed ? 1 : 0, ActMain(wordNum)["acmUnitPassFlag"]);
        Assert.Equal(passed ? 1 : 0, History(wordNum));
    }

    [Fact]
    public void WSProcessCommit_ClosingRow_ClearsFlags()
    {
        Seed("10400805", 0, 1, 0);
        // End status 2 on a case seeded with every flag at 1 resets the three flags to 0 and the
        // pass user and date to NULL.
        WebService1.ResultClass result = Commit("secret", "1", "2", "A1", "1", "F10400805-1");

        Assert.True(result.success, result.msg);
        DataRow row = ActMain("10400805");
        foreach (string col in new[] { "acmPassFlag", "acmUnitPassFlag", "BPMFlag" })
            Assert.Equal(0, row[col]);
        Assert.Equal(DBNull.Value, row["acmPassUser"]);
        Assert.Equal(DBNull.Value, row["acmPassDate"]);
    }

    [Fact]
    public void WSProcessCommit_RowWithoutChange_SavesHistoryOnly()
    {
        Seed("10400806", 0, 1, 0);
        // End flag 0 on form A1 leaves actMain as seeded but still writes one history row.
        WebService1.ResultClass result = Commit("secret", "0", "", "A1", "1", "F10400806-1");

        Assert.True(result.success, result.msg);
        Assert.Equal("無任何資料異動[不需異動DB]", result.msg);
        Assert.Equal(1, ActMain("10400806")["acmPassFlag"]);
        Assert.Equal(1, History("10400806"));
    }

    [Fact]
    public void WSProcessCommit_LetterWithoutDatabase_CommitsNothing()
    {
        Seed("10400807", 0, 0, 0);
        // The Z row has no matching database, so the F row is not committed either, yet the log
        // still gains two rows.
        WebService1.ResultClass result = Commit("secret", "1", "1", "A1", "1", "F10400807-1", "Z10400807-1");

        Assert.False(result.success);
        Assert.Equal(0, ActMain("10400807")["acmPassFlag"]);
        Assert.Equal(0, History("10400807"));
        Assert.Equal(2, LogRows());
    }

    [Fact]
    public void WSProcessCommit_WrongPassword_ChangesNothing()
    {
        Seed("10400808", 0, 0, 0);
        // A wrong password stops the call before any actMain or history change.
        WebService1.ResultClass result = Commit("wrong", "1", "1", "A1", "1", "F10400808-1");

        Assert.False(result.success);
        Assert.Equal("帳號或密碼錯誤", result.msg);
        Assert.Equal(0, ActMain("10400808")["acmPassFlag"]);
        Assert.Equal(0, History("10400808"));
    }

    [Fact]
    public void WSProcessCommit_LastRowWithoutChange_CountsEarlierRows()
    {
        Seed("10400809", 0, 0, 0);
        // The second SN has acmNo1 2, which was not seeded, so it changes no actMain row; the
        // message still counts the first SN's change and both SNs get history rows.
        WebService1.ResultClass result = Commit("secret", "1", "1", "A1", "1", "F10400809-1", "F10400809-2");

        Assert.True(result.success, result.msg);
        Assert.Equal("1個資料列受影響", result.msg);
        Assert.Equal(1, ActMain("10400809")["acmPassFlag"]);
        Assert.Equal(2, History("10400809"));
    }

    [Fact]
    public void WSProcessCommit_BadData_Fails()
    {
        WebService1 service = new WebService1();
        // Text that is not JSON and an empty array both fail, each with its own message.
        WebService1.ResultClass invalid = JsonConvert.DeserializeObject<WebService1.ResultClass>(service.WSProcessCommit("bpm", "secret", "not json"));
        WebService1.ResultClass empty = JsonConvert.DeserializeObject<WebService1.ResultClass>(service.WSProcessCommit("bpm", "secret", "[]"));

        Assert.False(invalid.success);
        Assert.NotEmpty(invalid.msg);
        Assert.False(empty.success);
        Assert.Equal("表單沒有任何資料，請確認是否格是正確", empty.msg);
    }

    [Fact]
    public void UpdateactPayData_UpdatesSampleRow()
    {
        // UpdateactPayData takes no arguments, so the test seeds the row it writes: year 103,
        // number 10, pay 1.
        DBHelper.Execute("B", "DELETE FROM actPay WHERE acmYear=103 AND acmNo=10; INSERT INTO actPay (acmYear,acmNo,acpPayYear,acpPayNo,acpPassFlag,acpPassMoney,acpPassUser) VALUES (103,10,103,1,0,100,'old')");

        Assert.True(JsonConvert.DeserializeObject<WebService1.ResultClass>(new WebService1().UpdateactPayData()).success);
        DataRow row = Row("B", "SELECT * FROM actPay WHERE acmYear=103 AND acmNo=10");
        Assert.Equal(1, row["acpPassFlag"]);
        Assert.Equal(DateTime.Today, row["acpPassDate"]);
        // acpPassMoney ends NULL although it was seeded as 100.
        Assert.Equal(DBNull.Value, row["acpPassMoney"]);
        Assert.Equal("測試人員", row["acpPassUser"]);
    }

    [Fact]
    public void UpdateactMainData_UpdatesSampleRow()
    {
        // The row is seeded with acmPassFlag 1 so the update to 0 is visible.
        DBHelper.Execute("F", "DELETE FROM actMain WHERE acmYear=105 AND acmWordNum='10400846'; INSERT INTO actMain (acmYear,acmWordNum,acmNo1,acmPassFlag) VALUES (105,'10400846',1,1)");

        Assert.True(JsonConvert.DeserializeObject<WebService1.ResultClass>(new WebService1().UpdateactMainData()).success);
        DataRow row = Row("F", "SELECT * FROM actMain WHERE acmYear=105 AND acmWordNum='10400846'");
        Assert.Equal(0, row["acmPassFlag"]);
        Assert.Equal(DateTime.Today, row["acmPassDate"]);
        Assert.Equal("測試人員", row["acmPassUser"]);
    }

    [Fact]
    public void SimpleCalls_Answer()
    {
        WebService1 service = new WebService1();
        Assert.Equal("Hello World", service.HelloWorld());
        Assert.Equal(5, service.HelloWorld2(2, 3));
        // The hash result is compared as fixed text, so any change to its encoding fails this
        // test.
        Assert.Equal("ungWv48Bz+pBQUDeXa4iI7ADYaOWF3qctBD/YfIAFa0=", service.GetString_SHA256("abc"));
    }
}
