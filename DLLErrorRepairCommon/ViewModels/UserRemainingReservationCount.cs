/*
 * Holds how many bookings one user has left, under a key ending in the user ID; a missing record
 * reads as zero.
 */
namespace DLLErrorRepairCommon.ViewModels
{
    public class UserRemainingReservationCount
    {
        [Newtonsoft.Json.JsonIgnore]
        public static string Key => $"UserRemainingReservationCount_" + UserVm.Default.UserID;

        public UserRemainingReservationCount()
        {

        }

        /// <summary>
        /// 剩余预约次数。
        /// </summary>
        [Newtonsoft.Json.JsonProperty("c")]
        public int Count { get; set; }
    }
}
