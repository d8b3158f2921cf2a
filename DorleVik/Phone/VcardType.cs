using System;
using System.Text;
namespace DorleVik.Phone
{
    /// <summary>
    /// Turns the driver's codes into the text that the service keeps in its channel table.
    /// </summary>
    public class VcardType
    {
        //通道状态: 0 空闲, 1 振铃, 2 摘机, 3 挂机, 4 故障
        public static string TvcGetChState(int state)
        {
            return state.ToString();
        }
        //来电显示方式
        public static string TvcGetCIDMode(int mode)
        {
            return mode.ToString();
        }
        //录音器状态: 0 空闲, 其他 正在录音
        public static string TvcCheckRecord(int state)
        {
            if (state == 0)
            {
                return "空闲";
            }
            return "正在录音";
        }
        //DTMF 缓冲区只含按键 0-9 * # D
        public static bool IsNumber(StringBuilder keys)
        {
            string s = keys.ToString();
            for (int i = 0; i < s.Length; i++)
            {
                if ("0123456789*#D".IndexOf(s[i]) < 0)
                {
                    return false;
                }
            }
            return true;
        }
        //文本转数字, 不是数字时返回默认值
        public static int StrToInt(string s, int defaultValue)
        {
            int n;
            if (Int32.TryParse(s, out n))
            {
                return n;
            }
            return defaultValue;
        }
    }
}
