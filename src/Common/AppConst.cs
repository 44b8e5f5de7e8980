/*
 * Holds fixed strings: four message-box captions, plus the site root and the coupon page address.
 * The view model downloads the coupon page and puts the root in front of each image path it finds.
 */
namespace midano.Common
{
    public class AppConst
    {
        public AppConst()
        {


        }
        public const string Const_MsgTitle_Question = "确认";
        public const string Const_MsgTitle_Warning = "警告";
        public const string Const_MsgTitle_Error = "错误";
        public const string Const_MsgTitle_Info = "信息";

        public const string Const_MdlHomePage = "http://www.mcdonalds.com.cn/";
        public const string Const_MdlCouponPage = "http://www.mcdonalds.com.cn/mclub/coupon_print2.aspx";
        
        
    }
}
