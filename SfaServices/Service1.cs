/*
 * Runs as a Windows service that drives a telephony card and reports its channels to web services.
 * Two timers work independently. Timer t calls a sync web method, but only inside a daily time
 * window read from the config file. Timer tChannel calls PollChannels every 200 ms. OnStart loads
 * the driver through OpenVcard, which builds DT_channel with one row per channel. Each poll
 * compares every channel's state with its row's oldState and, at each stage of a call, adds the
 * call, records it to a .wav file, gathers its digits, and finally saves and resets the row,
 * logging failures to a text file.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.ServiceProcess;
using System.Text;
using System.IO;
using System.Configuration;
using DorleVik.Phone;
namespace SfaServices
{
    public class Service1 : System.ServiceProcess.ServiceBase
    {
        private System.ComponentModel.IContainer components;
        /// <summary>
        /// Drives the data sync; OnStart sets its interval from DataSyncInterVal or disables it.
        /// </summary>
        private System.Timers.Timer t;
        public System.Diagnostics.EventLog evLog;
        /// <summary>
        /// Calls PollChannels every 200 ms; until OpenVcard has added rows to DT_channel, a pass
        /// loops over no channels.
        /// </summary>
        private System.Timers.Timer tChannel;
        private int MaxDtChannel;
        /// <summary>
        /// One row per channel, indexed by the channel number passed to Vcard; its columns are
        /// added without a type and so hold strings, and the table object also serves as the lock
        /// around CHANNEL_FLAG.
        /// </summary>
        private System.Data.DataTable DT_channel;
        private IntervalPhone.IntervalOp intervalOper;
        /// <summary>
        /// True while a PollChannels pass runs; set under the lock on DT_channel and cleared in
        /// that method's finally block.
        /// </summary>
        private bool CHANNEL_FLAG;
        /// <summary>
        /// Directory returned by getPath in OpenVcard; recording names are appended to it by plain
        /// concatenation, so any separator has to come from the returned path.
        /// </summary>
        private string AppPath;
        private Random recRandom;
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        private void InitializeComponent()
        {
            this.t = new System.Timers.Timer();
            this.evLog = new System.Diagnostics.EventLog();
            this.tChannel = new System.Timers.Timer();
            ((System.ComponentModel.ISupportInitialize)(this.t)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.tChannel)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.evLog)).BeginInit();
            this.t.Elapsed += new System.Timers.ElapsedEventHandler(this.t_Elapsed);
            this.t.Enabled = true;
            this.t.AutoReset = true;
            this.t.Interval = 5000;
            this.tChannel.Elapsed += new System.Timers.ElapsedEventHandler(this.tChannel_Elapsed);
            this.tChannel.Enabled = true;
            this.tChannel.AutoReset = true;
            this.tChannel.Interval = 200;
            this.evLog.Log = "VcSrvLog";
            this.ServiceName = "VcSrv";
            ((System.ComponentModel.ISupportInitialize)(this.t)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.tChannel)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.evLog)).EndInit();
        }
        public Service1()
        {
            // Read only in the message of the driver-load failure.
            MaxDtChannel = 500;
            DT_channel = new DataTable();
            intervalOper = new IntervalPhone.IntervalOp();
            // One generator for all recording names: two made in the same instant would give the
            // same numbers, and two channels would record into one file.
            recRandom = new Random();
            InitializeComponent();
        }
        protected override void OnStart(string[] args)
        {
            ///启动数据同步服务
            if (System.Configuration.ConfigurationSettings.AppSettings["AutoDataSync"].Trim() != "")
            {
                // Interval in milliseconds; a value that is not a whole number makes Convert throw
                // out of OnStart.
                t.Interval = Convert.ToInt32(System.Configuration.ConfigurationSettings.AppSettings["DataSyncInterVal"].Trim());
                t.Enabled = true;
                WriteErrLog("开启数据同步");

            }
            else
            {
                t.Enabled = false;
            }
            //硬件启动

            try
            {
                // A failure thrown here is only logged and the service keeps running; OpenVcard
                // also returns normally after logging its own later errors, so the success line is
                // written then too.
                OpenVcard(); 
                //启动
                tChannel.Enabled = true;
                WriteErrLog("硬件启动成功...");
            }
            catch (Exception e)
            {
                WriteErrLog("硬件启动失败..." + e.Message);
            }
        }

        protected override void OnStop()
        {
            //停止

            t.Enabled = false;
            tChannel.Enabled = false;
            Vcard.TvcFreeDrv();
            DT_channel.Dispose();
            this.intervalOper.Dispose();
            base.Dispose();
            WriteErrLog("硬件已停止");
        }

        protected override void OnPause()
        {
            t.Enabled = false;
        }

        protected override void OnContinue()
        {
            t.Enabled = false;
        }

        /// <summary>
        /// Only the timers stop here; the driver, table and web client are not released as they are
        /// in OnStop.
        /// </summary>
        protected override void OnShutdown()
        {

            t.Enabled = false;
            tChannel.Enabled = false;
            WriteErrLog("硬件已强制停止");
        }

        //数据同步    
        private void t_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            try
            {
                // Sync runs only between two times of day from config, each joined to today's
                // date; with 08:00 and 18:00, a tick at 07:59 or 18:01 returns without calling the
                // service. A time string Convert cannot parse lands in the catch below.
                if (DateTime.Now < Convert.ToDateTime(DateTime.Today.ToString("yyyy-MM-dd") + " " + ConfigurationSettings.AppSettings["AutoDataSyncPrevTime"].Trim()))
                {
                    //未开放
                    return;
                }
                if (DateTime.Now > Convert.ToDateTime(DateTime.Today.ToString("yyyy-MM-dd") + " " + ConfigurationSettings.AppSettings["AutoDataSyncNextTime"].Trim()))
                {
                    //已经过放，未到开同步时间
                    return;
                }
                IntervalSfa.Interval sync;
                string reply;
                if (ConfigurationSettings.AppSettings["SFAInterval"].Trim() != "")
                {
                    sync = new SfaServices.IntervalSfa.Interval();
                    sync.Url = ConfigurationSettings.AppSettings["SFAInterval"].Trim();
                    // 6000000 ms is 100 minutes, so one sync call may hold this tick that long.
                    sync.Timeout = 6000000;
                    reply = sync.GetData("GROUP_ID", "PASSWORD");
                    // A reply is logged only when "success" or "sussess" appears in it after its
                    // first character; other replies are dropped without a log line.
                    if (reply.IndexOf("success") > 0 || reply.IndexOf("sussess") > 0)
                    {
                        WriteErrLog("自动同步服务:" + reply);
                    }
                    sync = null;
                }
            }
            catch (Exception ex)
            {
                // Every failure, whether a missing key, a bad setting or a failed web call, is
                // logged with the same config-file message.
                WriteErrLog("导入配置文件出错,请重新检查配置文件!错误信息:" + ex.Message);
            }
        }
        //通道状态
        private void tChannel_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            PollChannels();
        }
        public void PollChannels()
        {
            // While the flag is set, the whole pass is skipped rather than queued, so a slow pass
            // means that later ticks are dropped.
            // Ticks come from a System.Timers.Timer every 200 ms on pool threads, and a web call
            // here can block for up to 120000 ms. This flag makes any tick that starts while a
            // pass is still running return at once; the lock makes its check and set one step.
            // The finally block below always clears it, even when a call throws.
            lock (DT_channel)
            {
                if (CHANNEL_FLAG == true)
                {
                    return;
                }
                CHANNEL_FLAG = true;   //锁定
            }
            try
            {
                // The sync address with SynUserService.asmx replaced by
                // phoneservices/phoneinterval.asmx; it is set again on every pass, and each web
                // call below may take up to 120000 ms.
                intervalOper.Url = ConfigurationSettings.AppSettings["SFAInterval"].Trim().Replace(@"SynUserService.asmx", @"phoneservices/phoneinterval.asmx");
                intervalOper.Timeout = 120000;
                string saveError = "";
                StringBuilder callerId = new StringBuilder(32, 500);
                StringBuilder dtmf = new StringBuilder();
                for (int i = 0; i < DT_channel.Rows.Count; i++)
                {
                    // Chid, filled with the channel index in OpenVcard, is overwritten on each
                    // pass with the caller-ID mode text.
                    DT_channel.Rows[i]["Chid"] = VcardType.TvcGetCIDMode(Vcard.TvcGetCIDMode(i));
                    DT_channel.Rows[i]["Cherr"] = VcardType.TvcCheckRecord(Vcard.TvcCheckRecord(i));
                    // States are compared as the text VcardType gives; oldState is updated before
                    // updateSystemType, so a failed report is logged and not retried on later
                    // ticks.
                    if (DT_channel.Rows[i]["oldState"].ToString() != VcardType.TvcGetChState(Vcard.TvcGetChState(i)))
                    {
                        DT_channel.Rows[i]["oldState"] = VcardType.TvcGetChState(Vcard.TvcGetChState(i));
                        ///保存状态
                        try
                        {
                             
                            intervalOper.updateSystemType(DT_channel.Rows[i]["oldState"].ToString(), i);
                        }
                        catch (Exception ee)
                        {
                            WriteErrLog(ee.Message);
                        }
                    }
                    // Channels whose raw state is 4 skip all call handling for this pass, though
                    // their Chid, Cherr and oldState were still refreshed above.
                    if (Vcard.TvcGetChState(i) != 4)
                    {
                        //如果不是处于复位就要去取相关数据
                        DT_channel.Rows[i]["ChCounter"] = Vcard.TvcGetChStateKeepTime(i);
                        // Exec steps a call through its stages: "0" to "1" in state "1" with the
                        // caller ID, "1" to "2" in state "2", and back to "0" in state "3"; each
                        // of the first two steps calls addPhone once and stores its result in
                        // CallID.
                        if (DT_channel.Rows[i]["oldState"].ToString() == "1")
                        {
                            DT_channel.Rows[i]["ringCount"] = Vcard.TvcGetRingCount(i).ToString();

                            // The caller ID is read into callerId with a limit of 32 characters,
                            // the capacity callerId was created with.
                            Vcard.TvcGetCallerId(i, callerId, 32);
                            DT_channel.Rows[i]["CallerID"] = callerId.ToString();
                            // Exec is set before the call, so a failed addPhone is not retried and
                            // CallID keeps its old value.
                            if (DT_channel.Rows[i]["Exec"].ToString() == "0")  //是否执行，如果是执行 ，不执行
                            {
                                DT_channel.Rows[i]["Exec"] = "1";
                                try
                                {
                                    DT_channel.Rows[i]["CallID"] = intervalOper.addPhone(i, DT_channel.Rows[i]["CallerID"].ToString(), i.ToString(), DateTime.Now.ToString("yy-MM-dd HH:mm:ss"), Vcard.TvcGetChState(i), DT_channel.Rows[i]["ringCount"].ToString());
                                }
                                catch (Exception ee)
                                {
                                    WriteErrLog("新来电调用Inteval服务出错" + ee.Message);
                                }
                            }
                        }
                        if (DT_channel.Rows[i]["oldState"].ToString() == "2")
                        {
                            // A result of 0 from TvcCheckRecord starts a new recording under
                            // AppPath, named from today's date in yyyyMMdd form followed by a
                            // random number; any other result refreshes the row's recording time
                            // and size instead.
                            if (Vcard.TvcCheckRecord(i) == 0)
                            {
                                DateTime sst = DateTime.Now;
                                string filename = sst.ToString("yyyyMMdd") + recRandom.Next().ToString() + ".wav";
                                DT_channel.Rows[i]["recFile"] = filename;
                                Vcard.TvcStartFileRecord(i, AppPath + filename, "");
                            }
                            else
                            {
                                DT_channel.Rows[i]["Cherr"] = VcardType.TvcCheckRecord(1);
                                DT_channel.Rows[i]["recTimer"] = Vcard.TvcGetRecordTime(i).ToString();
                                DT_channel.Rows[i]["recTimeLong"] = Vcard.TvcGetRecordTime(i).ToString();
                                DT_channel.Rows[i]["recSize"] = Vcard.TvcGetRecordBytes(i);
                            }
                            // Digits read this tick are appended to DTMFCode only when IsNumber
                            // accepts the buffer, with #, * and D removed; once digits were read,
                            // the card buffer is cleared either way.
                            if (Vcard.TvcGetDtmfStr(i, dtmf, true) > 0)
                            {
                                if (VcardType.IsNumber(dtmf))
                                {
                                    DT_channel.Rows[i]["DTMFCode"] = DT_channel.Rows[i]["DTMFCode"].ToString() + dtmf.ToString().Replace("#", "").Replace("*", "").Replace("D", "").Trim();
                                }
                                Vcard.TvcClrRxDtmfBuf(i);
                            }
                            // Reached only when state "1" was handled first; a call first seen in
                            // state "2" keeps Exec at "0" and makes no addPhone call here.
                            if (DT_channel.Rows[i]["Exec"].ToString() == "1")
                            {
                                DT_channel.Rows[i]["Exec"] = "2";
                                try
                                {
                                    DT_channel.Rows[i]["CallID"] = intervalOper.addPhone(i, "" + i, "", DateTime.Now.ToString("yy-MM-dd HH:mm:ss"), Vcard.TvcGetChState(i), DT_channel.Rows[i]["ringCount"].ToString());
                                }
                                catch (Exception ee)
                                {
                                    WriteErrLog("接摘机调用Inteval服务出错:" + ee.Message);
                                }
                            }
                        }
                        // The row is closed only when CallID is non-empty, that is after an
                        // addPhone call returned a value.
                        if (DT_channel.Rows[i]["oldState"].ToString() == "3" && DT_channel.Rows[i]["CallID"].ToString() != "")
                        {
                            if (DT_channel.Rows[i]["recFile"].ToString() == "")
                            {
                                Vcard.TvcClrCallerIdBuf(i);
                            }
                            // recTimeLong and recSize are still "" when the call was never
                            // recorded, and then count as 0.
                            saveError = intervalOper.updatePhoneType(Vcard.TvcGetChState(i), VcardType.StrToInt(DT_channel.Rows[i]["recFile"].ToString(), 0),
                                                                DT_channel.Rows[i]["recFile"].ToString(),
                                                                DT_channel.Rows[i]["DTMFCode"].ToString(),
                                                                DT_channel.Rows[i]["CallID"].ToString(),
                                                                VcardType.StrToInt(DT_channel.Rows[i]["recTimeLong"].ToString(), 0),
                                                                i.ToString(),
                                                                VcardType.StrToInt(DT_channel.Rows[i]["recSize"].ToString(), 0));
                            // A non-empty reply is logged with the channel numbered from 1; a
                            // throw from updatePhoneType is not caught in this method and ends the
                            // pass, leaving the row as it was for the next tick.
                            if (saveError != "")
                            {
                                WriteErrLog("通道:" + (i + 1).ToString() + "保存通道记录状态时出现错误,错误原因:" + saveError);
                            }

                            // The card's counters and recording are reset along with the row, so
                            // the next call on this channel starts from zero.
                            Vcard.TvcClearRingCount(i);
                            Vcard.TvcClearEchoCount(i);
                            Vcard.TvcStopRecord(i);

                            DT_channel.Rows[i]["Cherr"] = VcardType.TvcCheckRecord(Vcard.TvcCheckRecord(i));
                            DT_channel.Rows[i]["recTimer"] = "";
                            DT_channel.Rows[i]["recFile"] = "";
                            // Resetting Exec to "0" and clearing the recording fields lets the
                            // next ring on this channel start a new call record; clearing CallID
                            // closes the call once, not on every tick in state "3".
                            DT_channel.Rows[i]["Exec"] = "0";
                            DT_channel.Rows[i]["CallID"] = "";
                            DT_channel.Rows[i]["ChCounter"] = "";
                            DT_channel.Rows[i]["recTimeLong"] = "";
                            DT_channel.Rows[i]["recSize"] = "";
                            DT_channel.Rows[i]["DTMFCode"] = "";

                        }
                    }
                }
            }
            finally
            {
                CHANNEL_FLAG = false;   //打开
            }
        }
        private void OpenVcard()
        {
            // Sets the same web address as PollChannels, because getPath just below already needs
            // it.
            intervalOper.Url = ConfigurationSettings.AppSettings["SFAInterval"].Trim().Replace(@"SynUserService.asmx", @"phoneservices/phoneinterval.asmx");
            intervalOper.Timeout = 120000;
            AppPath = intervalOper.getPath();
            int CHMaxCount = 0;
            // A non-zero result means the driver failed to load, and the start fails with this
            // message.
            if (Vcard.TvcLoadDrvA() != 0)
            {
                //初始化失败
                throw new Exception("初始化硬件失败，请检查驱动程序是否已安装或相关硬件设备是否已正常连接!" + MaxDtChannel.ToString());
            }
            // When the card reports no channels, the table gets no columns or rows and the method
            // returns with nothing set up.
            CHMaxCount = Vcard.TvcGetTotalCh(); //获取实际的通道数
            if (CHMaxCount > 0)
            {
                //始化DATATABLE
                DT_channel.Columns.Add("Chid");
                DT_channel.Columns.Add("ringCount");
                DT_channel.Columns.Add("recTimer");
                DT_channel.Columns.Add("recFile");
                DT_channel.Columns.Add("recTimeLong");
                DT_channel.Columns.Add("Cherr");
                DT_channel.Columns.Add("CallerID");
                DT_channel.Columns.Add("oldState");
                DT_channel.Columns.Add("ChCounter");
                DT_channel.Columns.Add("Exec");
                DT_channel.Columns.Add("CallID");
                DT_channel.Columns.Add("recSize");
                DT_channel.Columns.Add("DTMFCode");
                int i;
                DataRow dr;
                // Rows start with Exec "0" and empty fields, the shape PollChannels expects of an
                // idle channel; with oldState "", the first pass reports each channel whose state
                // text is not empty.
                for (i = 0; i < CHMaxCount; i++)
                {
                    //生成行  
                    dr = DT_channel.NewRow();
                    dr["Chid"] = i.ToString();
                    dr["ringCount"] = "";
                    dr["recTimer"] = "00:00:00";
                    dr["recFile"] = "";
                    dr["recTimeLong"] = "";
                    dr["Cherr"] = "";
                    dr["CallerID"] = "";
                    dr["oldState"] = "";
                    dr["ChCounter"] = "";
                    dr["Exec"] = "0";
                    dr["CallID"] = "";
                    dr["recSize"] = "";
                    dr["DTMFCode"] = "";
                    //生成一行数据  
                    DT_channel.Rows.Add(dr);
                }
                DataSet ds = new DataSet();
                // The table becomes a member of ds, but it is still the same object the timer
                // polls.
                ds.Tables.Add(DT_channel);
                try
                {
                    // One pass runs first so the snapshot sent by systemState holds current
                    // states; if either call throws, the error is logged and the sensitivity setup
                    // below is skipped.
                    PollChannels();
                    intervalOper.systemState(ds);
                }
                catch (Exception e)
                {
                    WriteErrLog("InintSystem-003-保存通道当前状态时出现错误,错误原因:" + e.Message);
                    return;
                }
                
                //设置铃音
                try
                {
                    // The table from getLingMinDu is read by channel index, taking the first
                    // column; fewer rows than channels or a non-numeric value throws, and that
                    // channel's sensitivity and those of later channels are not set.
                    System.Data.DataTable sensitivity = intervalOper.getLingMinDu();
                    for (int i1 = 0; i1 < CHMaxCount; i1++)
                    {
                        // Channels whose raw state is 4 are skipped but still use up their row in
                        // the sensitivity table.
                        if (Vcard.TvcGetChState(i1) != 4)
                        {
                            //通道没有故障进行设置
                            Vcard.TvcSetRxDtmfDWLDT(i1, 1);
                            Vcard.TvcSetRxDtmfSensitive(i1, Convert.ToInt32(sensitivity.Rows[i1][0].ToString()));
                        }
                    }
                }
                catch (Exception e)
                {
                    WriteErrLog("设置铃音失败:" + e.Message);
                }
            }
        }


        private void WriteErrLog(String errLogInfo)
        {
            //错误信息写入日志
            string LogPath = Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, @"ServiceLog.txt");
            // Each message reopens ServiceLog.txt in the service's base directory in append mode,
            // creating it if missing, and writes one line prefixed with the local time.
            FileStream ErrLog = new FileStream(LogPath, System.IO.FileMode.Append, System.IO.FileAccess.Write);
            StreamWriter writer = new StreamWriter(ErrLog);
            writer.WriteLine(DateTime.Now.ToString() + " " + errLogInfo);
            writer.Flush();
            writer.Close();
            ErrLog.Close();
        }
    }
}
