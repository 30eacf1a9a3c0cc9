/*
 * Booking settings stored under one key shared by all users; MaxDays limits how many dates are
 * listed.
 */
namespace DLLErrorRepairCommon.ViewModels
{
    public class ReservationConfig
    {
        [Newtonsoft.Json.JsonIgnore]
        public static string Key => $"ReservationConfig";

        /// <summary>
        /// 最大预约天数，小于等于0则为未启用。
        /// </summary>
        [Newtonsoft.Json.JsonProperty("md")]
        public int MaxDays { get; set; } = 7;
    }
}
