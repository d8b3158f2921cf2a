/*
 * Declares bindings from managed code to the native tvcdrv.dll telephone voice-card driver,
 * covering driver load and release, caller ID, channel state, DTMF keys, echo counts, recording,
 * flash, dialing, ringing and pickup detection. Every member is a static extern, and apart from
 * the four driver-wide calls each one takes a channel number. The class keeps no state of its own,
 * so any rule about call order lives in the native driver.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;
namespace DorleVik.Phone
{
    /// <summary>
    /// Only static externs live here. The runtime binds each entry point on its first call and
    /// throws DllNotFoundException or EntryPointNotFoundException there if the DLL or the export
    /// cannot be found.
    /// </summary>
    public class Vcard
    {

        //驱动卡管理函数
        [DllImport("tvcdrv.dll")]
        public static extern Int32 TvcLoadDrvA();             //加载卡函数
        /// <summary>
        /// Returns void, so a failure to release the driver cannot be reported through this call.
        /// </summary>
        [DllImport("tvcdrv.dll")]
        public static extern void TvcFreeDrv();               //释放卡函数
        [DllImport("tvcdrv.dll")]
        public static extern int TvcGetTotalCh();             //获取卡通道总数
        /// <summary>
        /// The caller must create the StringBuilder with enough capacity before the call, because
        /// the native side writes into the buffer that the marshaller allocates from that capacity.
        /// </summary>
        [DllImport("tvcdrv.dll")]
        public static extern int TvcGetLastErrMsg([Out] System.Text.StringBuilder lpOutBuffer, int Want);   //获取上次错误信息描述字串
        //来电显示函数
        [DllImport("tvcdrv.dll")]
        public static extern int TvcGetCIDMode(Int32 ch);     //获取来电显示 方式
        /// <summary>
        /// The caller-ID text comes back through the same preallocated StringBuilder pattern; the
        /// buffer must be sized before the call.
        /// </summary>
        [DllImport("tvcdrv.dll")]
        public static extern int TvcGetCallerId(Int32 ch, [Out] System.Text.StringBuilder lpOutBuffer, Int32 want); //获取来电号码
        [DllImport("tvcdrv.dll")]
        public static extern int TvcClrCallerIdBuf(Int32 ch); //清来电号码缓冲区
        //状态信息函数
        [DllImport("tvcdrv.dll")]
        public static extern int TvcGetChState(Int32 ch);      //获取通道电话状态
        [DllImport("tvcdrv.dll")]
        public static extern int TvcGetRingCount(Int32 ch);    //获取呼入或呼出振铃次数
        [DllImport("tvcdrv.dll")]
        public static extern int TvcClearRingCount(Int32 ch);  //清呼入或呼出振铃次数
        [DllImport("tvcdrv.dll")]
        public static extern int TvcGetChStateKeepTime(Int32 ch); //获取当前状态 保持时间
        [DllImport("tvcdrv.dll")]
        public static extern int TvcGetCallDirection(Int32 ch);   //获取呼叫方向
        //DTMF 按键函数
        [DllImport("tvcdrv.dll")]
        public static extern int TvcGetDtmfStr(Int32 ch, [Out] System.Text.StringBuilder lpOutBuffer, bool bClr); //获取DTMF字符串
        /// <summary>
        /// With no MarshalAs attribute, bClr is marshalled as a 4-byte Win32 BOOL.
        /// </summary>
        [DllImport("tvcdrv.dll")]
        public static extern int TvcGetDtmfChar(Int32 ch, [Out] System.Text.StringBuilder lpOutBuffer, bool bClr); //读取一个按键
        [DllImport("tvcdrv.dll")]
        public static extern int TvcClrRxDtmfBuf(Int32 ch);     //清除DTMF缓冲区
        /// <summary>
        /// bDisplay is declared as int rather than bool, so the caller passes 0 or nonzero
        /// directly.
        /// </summary>
        [DllImport("tvcdrv.dll")]
        public static extern int TvcSetRxDtmfDWLDT(Int32 ch, int bDisplay); //设置DTMF按键交换时延
        [DllImport("tvcdrv.dll")]
        public static extern int TvcSetRxDtmfSensitive(Int32 ch, Int32 wLevel);  //设置DTMF按键接收灵敏度
        //断音检测函数
        [DllImport("tvcdrv.dll")]
        public static extern int TvcGetEchoCount(Int32 ch);     //获取断音次数
        [DllImport("tvcdrv.dll")]
        public static extern int TvcClearEchoCount(Int32 ch);   //清断音次数
        //录音函数
        [DllImport("tvcdrv.dll")]
        public static extern int TvcCheckRecord(Int32 ch);      //检测录音器是否空闲
        /// <summary>
        /// No CharSet is given, so both file-name strings are marshalled as ANSI.
        /// </summary>
        [DllImport("tvcdrv.dll")]
        public static extern int TvcStartFileRecord(Int32 ch,string szMasterFile,string szSlaveFile);//开始同步录音
        [DllImport("tvcdrv.dll")]
        public static extern int TvcStopRecord(Int32 ch);       //停止当前录音过程
        [DllImport("tvcdrv.dll")]
        public static extern int TvcGetRecordTime(Int32 ch);    //获取录音时间
        [DllImport("tvcdrv.dll")]
        public static extern int TvcGetRecordBytes(Int32 ch);   //获取录音量
        //特服功能函数
        [DllImport("tvcdrv.dll")]
        public static extern int TvcSendFlash(Int32 ch);        //向线路发送一次闪断
        [DllImport("tvcdrv.dll")]
        public static extern int TvcGetFlashState(Int32 ch);    //获取当前线路闪断状态
        [DllImport("tvcdrv.dll")]
        public static extern int TvcGetFlashTime(Int32 ch);     //获取当前闪断时间

        //呼出关联函数
        [DllImport("tvcdrv.dll")]
        public static extern int TvcDialOut(int ch, string tel_bei, string tel_zhu, int ucIsWaitDialTone, int uIsPolar);
        //震铃信号输出
        [DllImport("tvcdrv.dll")]
        public static extern int TvcStartRing(Int32 ch);
        /**设置摘机检测方式*/
        [DllImport("tvcdrv.dll")]
        public static extern int TvcSetDetectRemotePickup(int ch, bool bDetect);


    }
}
