/*
 * Exposes an ASMX web service whose only [WebMethod] is WSProcessCommit, which receives workflow
 * approval results as a JSON table. WSProcessCommit logs the request, checks the account and a
 * SHA-256 hash of the password against app settings, and then handles each row. For each row it
 * splits the SN into its keys and uses UpdateData to turn the row's handling flags into a
 * column-to-value map. It checks amounts, applies the update through actMain and records a
 * BPMHistoryList entry, all inside one TransactionScope. UpdateactPayData and UpdateactMainData
 * run fixed sample rows through the same JSON round trip and transaction pattern, and every method
 * returns a ResultClass serialized to JSON.
 */
using DB.WebService.DAT;
using MyLibrary;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.Data;
using System.Security.Cryptography;
using System.Text;
using System.Transactions;
using System.Web;
using System.Web.Services;
using ToolsFun;

namespace CysaNo
{
    /// <summary>
    /// WebService1 的摘要描述
    /// </summary>
    [WebService(Namespace = "http://tempuri.org/")]
    [WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
    [System.ComponentModel.ToolboxItem(false)]
    public class WebService1 : System.Web.Services.WebService
    {
        /// <summary>
        /// Data-access helpers created with each service instance; every database write in this
        /// class goes through one of these three objects.
        /// </summary>
        actPay actpayCls = new actPay();
        actMain actMainCls = new actMain();
        BPMHistoryList BPMHistoryListCls = new BPMHistoryList();
        

        /// <summary>
        /// Has no [WebMethod] attribute, so ASMX does not publish it as a service operation; the
        /// same holds for HelloWorld2, UpdateactPayData and UpdateactMainData.
        /// </summary>
        public string HelloWorld()
        {
            return "Hello World";
        }

        public int HelloWorld2(int a,int b)
        {
            return a+b;
        }

        public string UpdateactPayData()
        {
            // Builds one fixed sample row, round-trips it through JSON, and passes each resulting
            // row to actPay.UpdateactPayData inside a transaction.
            DataTable tmpData = new DataTable();
            tmpData.Columns.Add("acmYear");
            tmpData.Columns.Add("acmNo");
            tmpData.Columns.Add("acpPayYear");
            tmpData.Columns.Add("acpPayNo");
            tmpData.Columns.Add("acpPassFlag");
            tmpData.Columns.Add("acpPassDate");
            tmpData.Columns.Add("acpPassMoney");
            tmpData.Columns.Add("acpPassMemo");
            tmpData.Columns.Add("acpPassDTime");
            tmpData.Columns.Add("acpPassUser");
            // Columns were added without a type, so they default to string and each value here is
            // stored in its converted string form.
            tmpData.Rows.Add(103, 10, 103, 1, "1", DateTime.Now.Date, null, null, DateTime.Now, "測試人員");

            //json轉換
            string jsonString = JsonConvert.SerializeObject(tmpData);

            //反轉json
            DataTable myjsonrow = tmpData.Clone();
            // The deserialized table takes its column set and types from the JSON text, not from
            // tmpData.
            myjsonrow = JsonConvert.DeserializeObject<DataTable>(jsonString);

            //回傳結果
            ResultClass tmpResult = new ResultClass();

            //開啟交易模式
            using (TransactionScope T = new TransactionScope())
            {
                // Any exception skips T.Complete(), so disposing the scope rolls back every row
                // already updated and the message is returned instead.
                try
                {
                    foreach (DataRow tmpRow in myjsonrow.Rows)
                    {
                        actpayCls.UpdateactPayData(tmpRow);
                    }
                    T.Complete();
                    tmpResult.success = true;

                }
                catch (Exception e)
                {
                    tmpResult.success = false;
                    tmpResult.msg = e.Message;

                }
            }

            //回傳結果轉成json
            string jsonResultstring = JsonConvert.SerializeObject(tmpResult);
            return jsonResultstring;
        }

        /// <summary>
        /// Follows the same pattern as UpdateactPayData for one fixed actMain sample row, but
        /// rejects an empty table before opening a transaction.
        /// </summary>
        public string UpdateactMainData()
        {
            DataTable tmpData = new DataTable();
            tmpData.Columns.Add("acmYear");
            tmpData.Columns.Add("acmDataSour");
            tmpData.Columns.Add("acmWordNum");
            tmpData.Columns.Add("TaskID ");
            tmpData.Columns.Add("StepID");
            tmpData.Columns.Add("acmPassFlag");
            tmpData.Columns.Add("acmPassDate");
            tmpData.Columns.Add("acpPassMemo");
            tmpData.Columns.Add("acmPassDTime");
            tmpData.Columns.Add("acmPassUser");
            tmpData.Columns.Add("決行否");
            tmpData.Rows.Add(105, "F", "10400846", "A1", "99", "0", DateTime.Now.Date, "沒有意見", DateTime.Now, "測試人員",true);

            //json轉換
            string jsonString = JsonConvert.SerializeObject(tmpData);

            //反轉json
            DataTable myjsonrow = tmpData.Clone();
            myjsonrow = JsonConvert.DeserializeObject<DataTable>(jsonString);

            //回傳結果
            ResultClass tmpResult = new ResultClass();

            //檢查資料內容為是否錯誤
            if (myjsonrow.Rows.Count > 0)
            {
                //開啟交易模式
                using (TransactionScope T = new TransactionScope())
                {
                    try
                    {
                        foreach (DataRow tmpRow in myjsonrow.Rows)
                        {
                            // All rows share one scope; if any call throws, none of the updates
                            // are kept.
                            actMainCls.UpdateactMainData2( tmpRow);
                        }
                        T.Complete();
                        tmpResult.success = true;

                    }
                    catch (Exception e)
                    {
                        tmpResult.success = false;
                        tmpResult.msg = e.Message;

                    }
                }
            }
            else
            {
                tmpResult.success = false;
                tmpResult.msg = "表單沒有任何資料，請確認是否格是正確";
            }
            //回傳結果轉成json
            string jsonResultstring = JsonConvert.SerializeObject(tmpResult);
            return jsonResultstring;
        }

        /// <summary>
        /// Returns success only when at least one actMain row was changed or, with no mappable
        /// changes, when a history row was saved. Every outcome, except malformed JSON, is logged
        /// to WSProcessCommit_Log both on entry and on exit.
        /// </summary>
        [WebMethod]
        public string WSProcessCommit(string account, string password, string Data)
        {
            ResultClass tmpResult = new ResultClass();

            //登入驗證
            string tmpLoginErrmsg = "";
            try
            {
                // The request is logged before the credentials are checked, so failed logins are
                // recorded too; if logging throws, its message becomes the login error.
                SaveWSProcessCommitLog(account, password, Data);

                //帳號、密碼(SHA256)需與 Web.config 的 WSAccount、WSPassword 相同
                if (account != ConfigurationManager.AppSettings["WSAccount"] || GetString_SHA256(password) != ConfigurationManager.AppSettings["WSPassword"])
                    tmpLoginErrmsg = "帳號或密碼錯誤";
            }
            catch (Exception e)
            {
                tmpLoginErrmsg = e.Message;
            }

            // An empty error string is the only path into processing; any login or logging failure
            // skips straight to the error result.
            if (tmpLoginErrmsg.Length == 0)
            {
                DataTable tmpData = new DataTable();
                tmpData.Columns.Add("SN");
                tmpData.Columns.Add("TaskID");
                tmpData.Columns.Add("StepID");
                tmpData.Columns.Add("NodeName");
                tmpData.Columns.Add("FormType");
                tmpData.Columns.Add("HandleLeadTitle");
                tmpData.Columns.Add("HandleAccount");
                tmpData.Columns.Add("HandleDate");
                tmpData.Columns.Add("HandleStatus");
                tmpData.Columns.Add("HandleCommit");
                tmpData.Columns.Add("HandleEndFlag");
                tmpData.Columns.Add("HandleEndStatus");

                //json格式轉成table
                DataTable myjsonrow = tmpData.Clone();

                //檢查json資料是否為空
                try
                {
                    // Malformed JSON throws here and returns at once, before the closing result
                    // log is written.
                    myjsonrow = JsonConvert.DeserializeObject<DataTable>(Data);
                }
                catch (Exception e)
                {
                    tmpResult.success = false;
                    tmpResult.msg = e.Message;
                    return JsonConvert.SerializeObject(tmpResult);
                }

                

                //儲存成功
                int t_count = 0;

                // t_count totals the values returned by actMain writes; t_acmCount totals the
                // values returned by history inserts. Both drive the commit decision and the reply
                // message.
                int t_acmCount = 0;

                //寫入失敗原因
                string errmsg = "";

                //檢查內部有無異動資料

                bool ChangeFlag = false;

                //資料有存在
                if (myjsonrow.Rows.Count > 0)
                {
                    //開啟交易模式
                    using (TransactionScope T = new TransactionScope())
                    {
                        try
                        {
                            // Each row must carry SN, FormType, HandleStatus, HandleEndFlag,
                            // HandleEndStatus and the columns copied by SaveBPMHistoryListTable; a
                            // missing column throws and rolls back the whole batch.
                            foreach (DataRow tmpRow in myjsonrow.Rows)
                            {
                                //1.由sn判斷出 acmYear ,acmDataSour,acmWordNum,atmNumber
                                string sn = tmpRow["SN"].ToString();
                                // Example: SN "F10400846-2" gives the selector "F", the word
                                // number "10400846", the year atoi("104") and the number 2.
                                // Without a single "-" suffix, the number stays 0.
                                string[] SNs = sn.Split('-');

                                // The first SN segment must be at least 9 characters long, or
                                // Substring throws and the whole batch fails.
                                string tmpDBselect = SNs[0].Substring(0, 1);
                                string tmpacmWordNum = SNs[0].Substring(1, 8);
                                int tmpYear = StrFun.atoi(SNs[0].Substring(1, 3));
                                int tmpacmNO1 = 0;
                                if (SNs.Length == 2)
                                    tmpacmNO1 = StrFun.atoi(SNs[1]);

                                //是A5是必須要再判斷金額有沒有輸入，以及是否與總數金額相符
                                Dictionary<string, object> tmpDic = UpdateData(tmpRow);

                                // Records that at least one row mapped to a change, which later
                                // decides between the "failed" and "nothing to change" messages.
                                if (tmpDic.Count>0)
                                {
                                    ChangeFlag = true;
                                }

                                bool IsChangeData = true;

                                bool IsSaveHistory = true;

                                //檢查是否需要異動上傳資料
                                if (tmpDic.ContainsKey("Delete"))
                                {
                                    t_count += actMainCls.DeleteData(tmpYear, tmpacmWordNum, tmpDBselect, tmpacmNO1);
                                }
                                else
                                {
                                    //表示決行
                                    if (tmpDic.ContainsKey("acmUnitPassFlag"))
                                    {
                                        // UpdateData sets acmUnitPassFlag to 1 only for an A5 form
                                        // approved at the unit step; every other branch sets it to
                                        // 0, so the amount check runs only for that case.
                                        if (tmpDic["acmUnitPassFlag"].ToString().Equals("1"))
                                        {
                                            //判斷總金額
                                            DataTable tmpCheckResult = actMainCls.checkData(tmpDic, tmpYear, tmpacmWordNum, tmpDBselect, tmpacmNO1);

                                            // TotalMoney is compared with acmMoney; a failing row
                                            // is skipped for both the update and the history
                                            // insert, but the loop continues with the next row.
                                            decimal TotalMoney = StrFun.atoi(tmpCheckResult.Rows[0]["TotalMoney"]);
                                            decimal TotalPayMoney = StrFun.atoi(tmpCheckResult.Rows[0]["acmMoney"]);

                                            //由於總表為新增所以會是0
                                            if (TotalMoney == 0)
                                            {
                                                errmsg = "總金額為零，請先確認是否已登打資料";
                                                IsChangeData = false;
                                                IsSaveHistory = false;
                                            }

                                            //檢查是否相同，如果總金額為0就直接跳過
                                            if ((TotalMoney != TotalPayMoney)&&(TotalPayMoney>0) )
                                            {
                                                errmsg = "請購金額錯與總金額不符合，請確認";
                                                IsChangeData = false;
                                                IsSaveHistory = false;
                                            }
                                        }
                                    }


                                    //判斷是否可以異動BPM資料
                                    if (IsChangeData)
                                    {
                                        t_count += actMainCls.UpdateData(tmpDic, tmpYear, tmpacmWordNum, tmpDBselect, tmpacmNO1);
                                    }
                                }



                                // History is written even when the row mapped to no change; only a
                                // failed amount check suppresses it.
                                if (IsSaveHistory)
                                {
                                   t_acmCount += SaveBPMHistoryListTable(tmpRow, tmpYear, tmpacmNO1, tmpDBselect, tmpacmWordNum);
                                }

                            }

                            //判斷資料表是否有異動
                            if ((t_count + t_acmCount) > 0)
                            {
                                T.Complete();
                            }

                            // errmsg holds only the last failing row's message; it is reported
                            // only when no actMain row was updated at all.
                            if (t_count > 0)
                            {
                                tmpResult.success = true;
                                tmpResult.msg = t_count.ToString() + "個資料列受影響";
                            }
                            else
                            {
                                if (ChangeFlag)
                                {
                                    tmpResult.success = false;
                                    tmpResult.msg = errmsg;

                                    if (tmpResult.msg.Equals(""))
                                        tmpResult.msg = "無任何資料異動[執行失敗]";
                                }
                                else
                                {
                                    if (t_acmCount > 0)
                                    {
                                        tmpResult.success = true;
                                        tmpResult.msg = "無任何資料異動[不需異動DB]";
                                    }
                                    else
                                    {
                                        tmpResult.success = false;
                                        tmpResult.msg = "無任何資料異動[BPM表單]";
                                    }
                                        
                                }

                            }

                        }
                        catch (Exception e)
                        {
                            tmpResult.success = false;
                            tmpResult.msg = e.Message;

                        }
                    }
                }
                else
                {
                    tmpResult.success = false;
                    tmpResult.msg = "表單沒有任何資料，請確認是否格是正確";
                }
            }
            else
            {
                tmpResult.success = false;
                tmpResult.msg = tmpLoginErrmsg;
            }

            //回傳結果轉成json
            string jsonResultstring = JsonConvert.SerializeObject(tmpResult);
            // Logged after the transaction scope has closed, so this entry is written outside it;
            // single quotes are stripped from the logged copy only, not from the returned string.
            SaveWSProcessCommitLog(account, password, "回傳結果：" + jsonResultstring.Replace("'", ""));
            return jsonResultstring;
        }

        /// <summary>
        /// Hashes the text's bytes in the system default ANSI encoding and Base64-encodes the
        /// 32-byte digest into 44 characters ending in "=". WSPassword must hold the hash in that
        /// same form.
        /// </summary>
        public string GetString_SHA256(string tmpString)
        {
            SHA256 sha256 = new SHA256CryptoServiceProvider();
            byte[] source = Encoding.Default.GetBytes(tmpString);//将字符串转为Byte[]
            byte[] crypto = sha256.ComputeHash(source);//进行SHA256加密
            string result = Convert.ToBase64String(crypto);//把加密后的字符串从Byte[]转为字符串

            return result;
        }



        //將表單決行轉換成實際要更新DB資料
        //key =更新欄位，object=更新值
        protected Dictionary<string, object> UpdateData(DataRow tmpRow)
        {
            // An empty dictionary is returned when no branch matches; the branches are tested in
            // order and the first match wins.
            Dictionary<string, object> tmpDic = new Dictionary<string, object>();

            // Final approval: sets the pass flag and user, and adds the pass time and date only if
            // HandleDate parses as a date through IsValidDate.
            if (tmpRow["HandleEndFlag"].ToString() == "1" && tmpRow["HandleEndStatus"].ToString() == "1")
            {//同意
                tmpDic.Add("acmPassFlag", 1);
                DateTime tmpDatetime;
                if (tmpRow["HandleDate"].ToString().IsValidDate(out tmpDatetime)) //無限上綱，不需判斷，同意一定有時間
                {
                    tmpDic.Add("acmPassDtime", tmpDatetime);
                    tmpDic.Add("acmPassDate", tmpDatetime.Date);
                }
                tmpDic.Add("acmPassUser", tmpRow["HandleAccount"].ToString());
            }
            else if (tmpRow["HandleEndFlag"].ToString() == "1" && tmpRow["HandleEndStatus"].ToString() == "2")
            {//結案
                // Closing, voiding and returning to the applicant all write the same reset: both
                // pass flags and BPMFlag become 0, and every pass time, date and user becomes
                // null.
                tmpDic.Add("acmPassFlag", 0);
                tmpDic.Add("acmUnitPassFlag", 0);
                tmpDic.Add("BPMFlag", 0);

                tmpDic.Add("acmPassDtime", null);
                tmpDic.Add("acmPassDate", null);
                tmpDic.Add("acmUnitPassDtime", null);
                tmpDic.Add("acmUnitPassDate", null);
                tmpDic.Add("acmPassUser", null);
                tmpDic.Add("acmUnitPassUser", null);

            }
            else if (tmpRow["HandleEndFlag"].ToString() == "1" && tmpRow["HandleEndStatus"].ToString() == "4")
            {//作廢
                tmpDic.Add("acmPassFlag", 0);
                tmpDic.Add("acmUnitPassFlag", 0);
                tmpDic.Add("BPMFlag", 0);

                tmpDic.Add("acmPassDtime", null);
                tmpDic.Add("acmPassDate", null);
                tmpDic.Add("acmUnitPassDtime", null);
                tmpDic.Add("acmUnitPassDate", null);
                tmpDic.Add("acmPassUser", null);
                tmpDic.Add("acmUnitPassUser", null);
            }
            else if (tmpRow["HandleEndFlag"].ToString() == "0" && tmpRow["FormType"].ToString() == "A5" && tmpRow["HandleStatus"].ToString() == "1")//A5在執行科限上同意就要更新，表示總代書決行
            {
                // For an A5 form still in progress, an approval at this step sets only the
                // unit-level pass fields, which triggers the amount check in WSProcessCommit.
                tmpDic.Add("acmUnitPassFlag", 1);
                DateTime tmpDatetime;
                if (tmpRow["HandleDate"].ToString().IsValidDate(out tmpDatetime)) //無限上綱，不需判斷，同意一定有時間
                {
                    tmpDic.Add("acmUnitPassDtime", tmpDatetime);
                    tmpDic.Add("acmUnitPassDate", tmpDatetime.Date);
                }
                tmpDic.Add("acmUnitPassUser", tmpRow["HandleAccount"].ToString());
            }
            else if (tmpRow["HandleEndFlag"].ToString() == "0" && tmpRow["HandleStatus"].ToString() == "2")
            {//退回申請人
                tmpDic.Add("acmPassFlag", 0);
                tmpDic.Add("acmUnitPassFlag", 0);
                tmpDic.Add("BPMFlag", 0);

                tmpDic.Add("acmPassDtime", null);
                tmpDic.Add("acmPassDate", null);
                tmpDic.Add("acmUnitPassDtime", null);
                tmpDic.Add("acmUnitPassDate", null);
                tmpDic.Add("acmPassUser", null);
                tmpDic.Add("acmUnitPassUser", null);
            }
            else if (tmpRow["HandleEndFlag"].ToString() == "0" && tmpRow["FormType"].ToString() == "A5" && tmpRow["HandleStatus"].ToString() == "4")
            {//作廢
                tmpDic.Add("acmPassFlag", 0);
                tmpDic.Add("acmUnitPassFlag", 0);
                tmpDic.Add("BPMFlag", 0);

                tmpDic.Add("acmPassDtime", null);
                tmpDic.Add("acmPassDate", null);
                tmpDic.Add("acmUnitPassDtime", null);
                tmpDic.Add("acmUnitPassDate", null);
                tmpDic.Add("acmPassUser", null);
                tmpDic.Add("acmUnitPassUser", null);
            }


            // Keys are actMain column names, apart from the "Delete" key that WSProcessCommit also
            // tests for; null values are meant to clear a column.
            return tmpDic;
        }

        /// <summary>
        /// Copies eleven of the incoming row's workflow columns, leaving out FormType, and adds the
        /// year, number and word number parsed from SN. It inserts them as one BPMHistoryList row,
        /// passing the SN's leading character as the third argument, and returns InsertData's
        /// result.
        /// </summary>
        protected int SaveBPMHistoryListTable(DataRow tmpRow, int tmpYear, int tmpacmNO1,string tmpDBselect, string tmpacmWordNum)
        {
            //1.建立DataTable結構
            DataTable tmpData = new DataTable();
            tmpData.Columns.Add("SN");
            tmpData.Columns.Add("TaskID");
            tmpData.Columns.Add("StepID");
            tmpData.Columns.Add("NodeName");
            tmpData.Columns.Add("HandleLeadTitle");
            tmpData.Columns.Add("HandleAccount");
            tmpData.Columns.Add("HandleDate");
            tmpData.Columns.Add("HandleStatus");
            tmpData.Columns.Add("HandleCommit");
            tmpData.Columns.Add("HandleEndFlag");
            tmpData.Columns.Add("HandleEndStatus");

            tmpData.Columns.Add("acmYear");
            tmpData.Columns.Add("acmNo1");
            tmpData.Columns.Add("acmWordNum");

            //2.設定對應欄位值
            DataRow tmpRow1 = tmpData.NewRow();

            tmpRow1["SN"] = tmpRow["SN"];
            tmpRow1["TaskID"] = tmpRow["TaskID"];
            tmpRow1["StepID"] = tmpRow["StepID"];
            tmpRow1["NodeName"] = tmpRow["NodeName"];
            tmpRow1["HandleLeadTitle"] = tmpRow["HandleLeadTitle"];
            tmpRow1["HandleAccount"] = tmpRow["HandleAccount"];
            tmpRow1["HandleDate"] = tmpRow["HandleDate"];
            tmpRow1["HandleStatus"] = tmpRow["HandleStatus"];
            tmpRow1["HandleCommit"] = tmpRow["HandleCommit"];
            tmpRow1["HandleEndFlag"] = tmpRow["HandleEndFlag"];
            tmpRow1["HandleEndStatus"] = tmpRow["HandleEndStatus"];

            // These three values come from the SN parsing in WSProcessCommit, not from the JSON
            // row.
            tmpRow1["acmWordNum"] =tmpacmWordNum;
            tmpRow1["acmYear"] = tmpYear;
            tmpRow1["acmNo1"] = tmpacmNO1;

            tmpData.Rows.Add(tmpRow1);

            //3.執行Insert
            return BPMHistoryListCls.InsertData("BPMHistoryList", tmpData, tmpDBselect);
        }

        /// <summary>
        /// Writes one WSProcessCommit_Log row holding the current time, the raw payload and the
        /// account, and returns InsertData's result.
        /// </summary>
        protected int SaveWSProcessCommitLog(string tmpaccount,string tmppassword,string tmpData)
        {
            //1.建立DataTable結構
            DataTable tmpData1 = new DataTable();
            tmpData1.Columns.Add("SendDateTime",typeof(DateTime));
            tmpData1.Columns.Add("JsonData");
            tmpData1.Columns.Add("Account");
            tmpData1.Columns.Add("Password");

            //2.設定對應欄位值
            DataRow tmpRow1 = tmpData1.NewRow();

            tmpRow1["SendDateTime"] = DateTime.Now;
            tmpRow1["JsonData"] = tmpData;
            tmpRow1["Account"] = tmpaccount;
            // A non-empty password is always stored as six asterisks; only a null or empty one is
            // stored as given.
            tmpRow1["Password"] = string.IsNullOrEmpty(tmppassword) ? tmppassword : "******";


            tmpData1.Rows.Add(tmpRow1);

            //3.執行Insert
            return BPMHistoryListCls.InsertData("WSProcessCommit_Log", tmpData1, "B");
        }

        /// <summary>
        /// Reply body serialized to JSON by every method: success and msg carry the outcome, and
        /// Data is never assigned here, so it serializes as null.
        /// </summary>
        public class ResultClass
        {
            public bool success { get; set; }

            public string msg { get; set; }

            public string Data { get; set; }
        }

    }
}
