using Resto.Front.Api.Data.Orders;

namespace Plugin.BeInTouch.App.Models
{
    /// <summary>
    /// Информация о подарочной карте iikoCard5
    /// </summary>
    public class MobileIikoCard51OrderInfo
    {
        /// <summary>
        /// Номер подарочной карты iikoCard5
        /// </summary>
        public string Coupon { get; set; }

        public MobileIikoCard51OrderInfo(IIikoCard51OrderInfo info)
        {
            // Always a string: "" when either the info or its coupon is missing.
            Coupon = info?.Coupon?.Number ?? string.Empty;
        }
    }
}
