/*
 * Describes a date range whose days all share one list of bookable times, each with its own
 * booking limit; it is stored under a key without a user ID.
 */
using System;
using System.Collections.Generic;

namespace DLLErrorRepairCommon.ViewModels
{
    /// <summary>
    /// 可预约的时间表（每天时间一样）。
    /// </summary>
    public class ShiftSchedule
    {
        [Newtonsoft.Json.JsonIgnore]
        public static string Key => $"ShiftSchedule";

        private DateTime _startDate;

        [Newtonsoft.Json.JsonProperty("sd")]
        public DateTime StartDate
        {
            // The getters drop the time part, so an end of now plus 31 days reads back as midnight
            // of that day, and that day is still included.
            get => _startDate.Date;
            set => _startDate = value;
        }

        private DateTime _endDate;

        [Newtonsoft.Json.JsonProperty("ed")]
        public DateTime EndDate
        {
            get => _endDate.Date;
            set => _endDate = value;
        }

        /// <summary>
        /// 所有可预约的区间。
        /// </summary>
        [Newtonsoft.Json.JsonProperty("ts")]
        public List<ReservationTimeSpan> Times { get; } = new List<ReservationTimeSpan>();
    }

    public class ReservationTimeSpan
    {
        [Newtonsoft.Json.JsonProperty("t")]
        public TimeSpan Time { get; set; }

        /// <summary>
        /// 该时间段预约人数限制。
        /// </summary>
        [Newtonsoft.Json.JsonProperty("c")]
        public int MaxCount { get; set; }
    }
}
