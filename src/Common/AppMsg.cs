/*
 * Message-box texts: Const_Msg02 reports a failed coupon download, Const_Msg03 a saved picture.
 */
namespace midano.Common
{
    public class AppMsg
    {
        public AppMsg()
        {
        }
        public static string Const_Msg01 = "无法连接到互联网。";
        public static string Const_Msg02 = "可能是由于网络原因导致获取优惠券列表的时候出现错误，请重试！";
        public static string Const_Msg03 = "图片保存成功了。";
    }
}
