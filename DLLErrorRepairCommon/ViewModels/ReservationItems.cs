/*
 * View-model items for booking. A ReservationDateItem holds one day's ReservationTimeItem slots
 * and the chosen slot, and a slot reports whether it can still be booked. Each forwards
 * notifications for its computed property from the SetValue callback of the property that property
 * depends on.
 */
using System;
using System.Collections.ObjectModel;
using CamoryUI;

namespace DLLErrorRepairCommon.ViewModels
{
    /// <summary> 专家服务窗口的选项卡 </summary>
    public enum ReservationTabs
    {
        /// <summary> 预约 </summary>
        Reservation,
        /// <summary> 预约记录 </summary>
        Records,
    }

    /// <summary> 预约的处理状态 </summary>
    public enum ReservationStates
    {
        Unprocessed,
        Processing,
        Processed,
    }

    /// <summary> 可预约的一天及其时段 </summary>
    public class ReservationDateItem : UIVm
    {
        /// <summary>
        /// Only the day part is used: SelectedDateTime takes Date.Date and adds the slot's Time, so
        /// a Time of 14:30 gives 14:30 on that day whatever time Date carries.
        /// </summary>
        public DateTime Date { get; set; }

        public ObservableCollection<ReservationTimeItem> Times { get; } = new ObservableCollection<ReservationTimeItem>();

        private ReservationTimeItem _selectedTime;
        public ReservationTimeItem SelectedTime
        {
            get => _selectedTime;
            // SelectedDateTime has no setter of its own, so its change is announced here whenever
            // the selection changes.
            set => SetValue(ref _selectedTime, value, (n, o) => RaisePropertyChanged(nameof(SelectedDateTime)));
        }

        /// <summary> 所选时段的开始时间；未选时为 null </summary>
        public DateTime? SelectedDateTime => SelectedTime == null ? null : Date.Date.Add(SelectedTime.Time);
    }

    /// <summary> 一个时段：已约满时不可预约 </summary>
    public class ReservationTimeItem : UIVm
    {
        /// <summary>
        /// Offset from midnight of the parent day.
        /// </summary>
        public TimeSpan Time { get; set; }

        public int MaxReservedCount { get; set; }

        private int _reservedCount;
        public int ReservedCount
        {
            get => _reservedCount;
            set => SetValue(ref _reservedCount, value, (n, o) => RaisePropertyChanged(nameof(EnableReserved)));
        }

        /// <summary>
        /// With MaxReservedCount 0 a slot is never bookable; with 3 it stays bookable for counts 0
        /// to 2. Only ReservedCount changes announce this property.
        /// </summary>
        public bool EnableReserved => ReservedCount < MaxReservedCount;
    }
}
