/*
 * Runs an expert-service booking form: it builds the list of bookable dates and time slots, shows
 * the user's past bookings, and saves a new booking after checks. Load and TrySubmit do their work
 * on pool threads and change the two bound collections inside lock(this), which the constructor
 * registers as their synchronization lock. InitReservationData writes the slot schedule and
 * settings through UserDataHelper, reads them back, and counts per-slot marker keys to get each
 * slot's taken count. TrySubmit re-runs it before saving, so the choice is checked against fresh
 * data, then stores the record, lowers the remaining count and writes a ReservationDataA marker.
 */
using CamoryUI;
using DLLErrorRepairCommon.Windows;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;

namespace DLLErrorRepairCommon.ViewModels
{
    /// <summary>
    /// Shows an element only when the bound value is the string "b"; null or any other string
    /// collapses it, and a non-string value makes the cast throw.
    /// </summary>
    internal class HuaweiTrueVisibilityCvt : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if ((string)value == "b") return Visibility.Visible;
            return Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    /// <summary>
    /// Inverse of HuaweiTrueVisibilityCvt: the value "b" collapses the element, and anything else,
    /// null included, shows it.
    /// </summary>
    internal class HuaweiFalseVisibilityCvt : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if ((string)value == "b") return Visibility.Collapsed;
            return Visibility.Visible;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }



    public class ExpertServicesWindowVm : SingleInstanceUIVm<ExpertServicesWindowVm>
    {
        private bool _isLoading;

        /// <summary>
        /// 正在加载。
        /// </summary>
        public bool IsLoading
        {
            get => _isLoading;
            set => SetValue(ref _isLoading, value);
        }

        /// <summary>
        /// Starts at the enum's default value; TrySubmit switches it to Records after a successful
        /// save.
        /// </summary>
        private ReservationTabs _tab = default;

        /// <summary>
        /// 选项卡。
        /// </summary>
        public ReservationTabs Tab
        {
            get => _tab;
            set => SetValue(ref _tab, value);
        }

        /// <summary>
        /// Filled from UserRemainingReservationCount in InitReservationData and from
        /// ReduceReservationCount after a save; zero or less makes submitting open
        /// ExpertServicesBuyMsgWindow instead.
        /// </summary>
        private int _remainingReservationCount;

        /// <summary>
        /// 剩余预约次数。
        /// </summary>
        public int RemainingReservationCount
        {
            get => _remainingReservationCount;
            set => SetValue(ref _remainingReservationCount, value);
        }

        private string _contactInformation;

        /// <summary>
        /// 联系方式。
        /// </summary>
        public string ContactInformation
        {
            get => _contactInformation;
            set => SetValue(ref _contactInformation, value);
        }

        private string _problemDescription;

        /// <summary>
        /// 问题描述。
        /// </summary>
        public string ProblemDescription
        {
            get => _problemDescription;
            set => SetValue(ref _problemDescription, value);
        }

        /// <summary>
        /// 预约记录集合。
        /// </summary>
        public ObservableCollection<ReservationData> ReservationDataCollection { get; } = new ObservableCollection<ReservationData>();

        /// <summary>
        /// Rebuilds the record list from this user's stored ReservationData list, newest booking
        /// first; with nothing stored the list ends up empty. Callers hold lock(this) because the
        /// collection is bound.
        /// </summary>
        private void LoadReseredData()
        {
            ReservationDataCollection.Clear();
            var reservedDatas = UserDataHelper.GetOrDefault(ReservationData.Key, () => new System.Collections.Generic.List<ReservationData>())
                .OrderByDescending(p => p.ReservationTime);
            foreach (var reservedData in reservedDatas.ToList())
            {
                ReservationDataCollection.Add(reservedData);
            }
        }

        /// <summary>
        /// 可预约日期时间集合。
        /// </summary>
        public ObservableCollection<ReservationDateItem> ReservationDateCollection { get; } = new ObservableCollection<ReservationDateItem>();

        private ReservationDateItem _selectedReservationDate;

        /// <summary>
        /// 被选择的预约日期时间。
        /// </summary>
        public ReservationDateItem SelectedReservationDate
        {
            get => _selectedReservationDate;
            set
            {
                // When the value actually changes to a date whose SelectedTime is still null, that
                // date's first slot is picked, or null if it has none; this pick ignores
                // EnableReserved, so InitReservationData overwrites it right after assigning.
                if (SetValue(ref _selectedReservationDate, value) &&
                    _selectedReservationDate != null &&
                    _selectedReservationDate.SelectedTime == null)
                {
                    _selectedReservationDate.SelectedTime = _selectedReservationDate.Times.FirstOrDefault();
                }
            }
        }

        /// <summary>
        /// 初始化预约数据。
        /// </summary>
        public void InitReservationData()
        {
            // Seeds a fixed schedule: one range from today to 31 days ahead with sixteen half-hour
            // slots from 09:00 to 17:30, with no 12:00 or 12:30, each taking up to two bookings.
            // The schedule and a default ReservationConfig are written on every call, before being
            // read back below.
            var shiftSchedules = new System.Collections.Generic.List<ShiftSchedule>();
            var shiftSchedule = new ShiftSchedule
            {
                StartDate = DateTime.Today,
                EndDate = DateTime.Now.AddDays(31),
            };
            shiftSchedule.Times.Add(new ReservationTimeSpan { Time = TimeSpan.Parse("09:00"), MaxCount = 2 });
            shiftSchedule.Times.Add(new ReservationTimeSpan { Time = TimeSpan.Parse("09:30"), MaxCount = 2 });
            shiftSchedule.Times.Add(new ReservationTimeSpan { Time = TimeSpan.Parse("10:00"), MaxCount = 2 });
            shiftSchedule.Times.Add(new ReservationTimeSpan { Time = TimeSpan.Parse("10:30"), MaxCount = 2 });
            shiftSchedule.Times.Add(new ReservationTimeSpan { Time = TimeSpan.Parse("11:00"), MaxCount = 2 });
            shiftSchedule.Times.Add(new ReservationTimeSpan { Time = TimeSpan.Parse("11:30"), MaxCount = 2 });
            shiftSchedule.Times.Add(new ReservationTimeSpan { Time = TimeSpan.Parse("13:00"), MaxCount = 2 });
            shiftSchedule.Times.Add(new ReservationTimeSpan { Time = TimeSpan.Parse("13:30"), MaxCount = 2 });
            shiftSchedule.Times.Add(new ReservationTimeSpan { Time = TimeSpan.Parse("14:00"), MaxCount = 2 });
            shiftSchedule.Times.Add(new ReservationTimeSpan { Time = TimeSpan.Parse("14:30"), MaxCount = 2 });
            shiftSchedule.Times.Add(new ReservationTimeSpan { Time = TimeSpan.Parse("15:00"), MaxCount = 2 });
            shiftSchedule.Times.Add(new ReservationTimeSpan { Time = TimeSpan.Parse("15:30"), MaxCount = 2 });
            shiftSchedule.Times.Add(new ReservationTimeSpan { Time = TimeSpan.Parse("16:00"), MaxCount = 2 });
            shiftSchedule.Times.Add(new ReservationTimeSpan { Time = TimeSpan.Parse("16:30"), MaxCount = 2 });
            shiftSchedule.Times.Add(new ReservationTimeSpan { Time = TimeSpan.Parse("17:00"), MaxCount = 2 });
            shiftSchedule.Times.Add(new ReservationTimeSpan { Time = TimeSpan.Parse("17:30"), MaxCount = 2 });
            shiftSchedules.Add(shiftSchedule);
            UserDataHelper.TrySet(ShiftSchedule.Key, shiftSchedules);
            UserDataHelper.TrySet(ReservationConfig.Key, new ReservationConfig());

            // The old selection is remembered before the list is cleared because the rebuilt items
            // are new objects; the choice is matched back by date and time below.
            var oldDate = SelectedReservationDate;
            var oldTime = oldDate?.SelectedTime;
            // Clearing the selection first means no item from the old list stays selected once the
            // collection is emptied.
            SelectedReservationDate = null;
            ReservationDateCollection.Clear();
            var maxDay = UserDataHelper.GetOrDefault(ReservationConfig.Key,
                () => new ReservationConfig()).MaxDays;
            // With MaxDays zero or less the list stays empty, nothing is selected, and
            // RemainingReservationCount is not refreshed.
            if (maxDay <= 0) return;

            var shiftSchs = UserDataHelper.GetOrDefault(ShiftSchedule.Key,
                () => new System.Collections.Generic.List<ShiftSchedule>());
            // Fetched once with the bare prefix, which stops before the slot time and user ID, so
            // markers for all slots are counted from this one list below.
            var boolReservationKeys = UserDataHelper.GetFileList(ReservationDataA.GetPrefix());
            var nowTime = DateTime.Now;
            foreach (var shiftSch in shiftSchs)
            {
                if (shiftSch.Times.Count == 0) continue;
                // StartDate and EndDate read back as midnight, so the loop walks whole days and
                // includes the end day.
                for (DateTime curDate = shiftSch.StartDate;
                    curDate <= shiftSch.EndDate;
                    curDate = curDate.AddDays(1))
                {
                    if (curDate < nowTime.Date) continue;
                    System.Collections.Generic.IEnumerable<ReservationTimeSpan> workTimes = shiftSch.Times;
                    // For today, only slots more than ten minutes ahead count: at 14:25 the cutoff
                    // is 14:35, leaving 15:00 to 17:30, six slots; from 17:20 on no slot is left
                    // and today is skipped.
                    if (curDate == nowTime.Date)
                    {
                        var nowDayTime = nowTime.TimeOfDay.Add(TimeSpan.FromMinutes(10));
                        workTimes = shiftSch.Times.Where(p => p.Time > nowDayTime);
                    }
                    if (workTimes.Count() == 0) continue;
                    var reservationDateItem = new ReservationDateItem
                    {
                        Date = curDate,
                    };
                    foreach (var workTime in workTimes)
                    {
                        // A slot's taken count is the number of listed keys that contain its
                        // minute-precision prefix, whose timestamp ends in 0930 for a 09:30 slot.
                        reservationDateItem.Times.Add(new ReservationTimeItem
                        {
                            MaxReservedCount = workTime.MaxCount,
                            ReservedCount = boolReservationKeys.Count(p => p.Contains(ReservationDataA.GetPrefix(curDate.Date.Add(workTime.Time)))),
                            Time = workTime.Time,
                        });
                    }
                    ReservationDateCollection.Add(reservationDateItem);

                    // MaxDays counts date items, not calendar days: with the default 7, skipped
                    // days don't use up the quota, and both loops stop at the seventh item.
                    if (ReservationDateCollection.Count >= maxDay) break;
                }
                if (ReservationDateCollection.Count >= maxDay) break;
            }

            // With no earlier choice, the first date and its first slot with EnableReserved true
            // are taken.
            if (oldDate == null)
            {
                SelectedReservationDate = ReservationDateCollection.FirstOrDefault();
                if (SelectedReservationDate != null)
                {
                    SelectedReservationDate.SelectedTime = SelectedReservationDate.Times.FirstOrDefault(p => p.EnableReserved);
                }
            }
            else
            {
                // Otherwise the same date is looked up again, and if it is no longer listed the
                // selection stays null. An earlier time is matched by its Time; when that slot is
                // gone SelectedTime becomes null, which TrySubmit reports.
                SelectedReservationDate = ReservationDateCollection.FirstOrDefault(p => p.Date == oldDate.Date);
                if (SelectedReservationDate != null)
                {
                    if (oldTime == null)
                    {
                        SelectedReservationDate.SelectedTime = SelectedReservationDate.Times.FirstOrDefault(p => p.EnableReserved);
                    }
                    else
                    {
                        SelectedReservationDate.SelectedTime = SelectedReservationDate.Times.FirstOrDefault(p => p.Time == oldTime.Time);
                    }
                }
            }

            // A user with no stored count reads as zero.
            var remainingReservationCount = UserDataHelper.GetOrDefault(UserRemainingReservationCount.Key,
                () => new UserRemainingReservationCount());
            RemainingReservationCount = remainingReservationCount.Count;
        }

        public ExpertServicesWindowVm()
        {
            // The view model itself is the lock object; Load and TrySubmit take lock(this) around
            // their changes to these collections to match.
            BindingOperations.EnableCollectionSynchronization(ReservationDataCollection, this);
            BindingOperations.EnableCollectionSynchronization(ReservationDateCollection, this);
        }

        /// <summary>
        /// 加载。
        /// </summary>
        public void Load()
        {
            // Work runs on a pool thread; any exception is swallowed, and IsLoading is cleared
            // afterwards either way.
            Task.Run(() =>
            {
                IsLoading = true;
                try
                {
                    // The collections change under the lock that their bound views take.
                    lock (this)
                    {
                        InitReservationData();
                        LoadReseredData();
                    }
                }
                catch { }
                IsLoading = false;
            });
        }

        public ICommand SubmitCommand => EnsureCommand(Submit);

        /// <summary>
        /// 点击提交。
        /// </summary>
        private void Submit()
        {
            // These checks run on the calling thread in this order: remaining count, contact,
            // description, chosen slot, then a ten-minute lead; the first failure shows its
            // message and stops.
            if (RemainingReservationCount <= 0)
            {
                new ExpertServicesBuyMsgWindow
                {
                    Owner = CamoryUI.CUI.GetAcitveWindow(),
                }.ShowDialog();
                return;
            }

            if (string.IsNullOrWhiteSpace(ContactInformation))
            {
                CamoryUI.CUI.ShowWarningMessageBox("联系方式不能为空！");
                return;
            }

            if (string.IsNullOrWhiteSpace(ProblemDescription))
            {
                CamoryUI.CUI.ShowWarningMessageBox("问题描述不能为空！");
                return;
            }

            if (SelectedReservationDate == null || SelectedReservationDate.SelectedTime == null)
            {
                CamoryUI.CUI.ShowWarningMessageBox("请选择预约时间！");
                return;
            }

            // A 15:00 slot passes this check up to 14:50 exactly; one second later it is rejected.
            if (SelectedReservationDate.SelectedDateTime < DateTime.Now.AddMinutes(10))
            {
                CamoryUI.CUI.ShowWarningMessageBox($"请提前10分钟预约，当前时间{DateTime.Now:yyyy-MM-dd HH:mm}。");
                return;
            }


            // Saving moves off the calling thread; TrySubmit catches its own errors, so IsLoading
            // is cleared after it returns.
            Task.Run(() =>
            {
                IsLoading = true;
                TrySubmit();
                IsLoading = false;
            });
        }

        private void TrySubmit()
        {
            try
            {
                // These are this user's records; a record already at the same booked time rejects
                // a second booking for it.
                var reservationDatas = UserDataHelper.GetOrDefault(ReservationData.Key, () => new System.Collections.Generic.List<ReservationData>());
                if (reservationDatas.Exists(p => p.ReservationTime == SelectedReservationDate.SelectedDateTime))
                {
                    CamoryUI.CUI.ShowWarningMessageBox("禁止重复预约！");
                    return;
                }

                // Captured before the refresh, which replaces the items; after it the selection
                // may point at new objects or be null.
                var oldDate = SelectedReservationDate;
                var oldTime = oldDate.SelectedTime;
                //更新数据的同时检查，以防数据更新导致预约时间发生了变化，但是界面并没有重新加载数据
                lock (this) InitReservationData();

                // The refreshed count is checked again, since it may differ from the value Submit
                // checked.
                if (RemainingReservationCount <= 0)
                {
                    // This runs on a pool thread; the window is made and shown on the UI thread.
                    CamoryUI.CUI.CheckInvokeOnUI(() => new ExpertServicesBuyMsgWindow
                    {
                        Owner = CamoryUI.CUI.GetAcitveWindow(),
                    }.ShowDialog());
                    return;
                }

                if (SelectedReservationDate == null || SelectedReservationDate.SelectedTime == null)
                {
                    CamoryUI.CUI.ShowWarningMessageBox("请选择预约时间！");
                    return;
                }

                // A changed date or time means the restored selection is not the one the user saw,
                // so they must pick again.
                if (SelectedReservationDate.Date != oldDate.Date ||
                    SelectedReservationDate.SelectedTime.Time != oldTime.Time)
                {
                    CamoryUI.CUI.ShowWarningMessageBox("请重新选择预约时间！");
                    return;
                }
                // The limit is judged on the refreshed taken count, which includes markers written
                // since the list was last built.
                if (!SelectedReservationDate.SelectedTime.EnableReserved)
                {
                    CamoryUI.CUI.ShowWarningMessageBox("选择的预约时间已约满，请选择其他时间！");
                    return;
                }

                // The record is appended to the list read at the start of this method and saved
                // whole under this user's key.
                reservationDatas.Add(new ReservationData
                {
                    ContactInformation = ContactInformation,
                    ProblemDescription = ProblemDescription,
                    ReservationTime = SelectedReservationDate.SelectedDateTime.Value,
                    State = ReservationStates.Unprocessed,
                });
                if (
                    UserDataHelper.TrySet(ReservationData.Key, reservationDatas)
                    )
                {
                    // These steps run only after the record is saved: the count is lowered, a
                    // marker key for the slot is written so later InitReservationData runs count
                    // this booking, and the local taken count is raised so the view shows it
                    // without a rebuild.
                    RemainingReservationCount = UserDataHelper.ReduceReservationCount();
                    UserDataHelper.TrySet(ReservationDataA.GetKey(SelectedReservationDate.SelectedDateTime.Value),
                        ReservationDataA.Instance, ReservationDataA.DeleteAfterDays);
                    SelectedReservationDate.SelectedTime.ReservedCount++;

                    try
                    {
                        // A failed reload leaves the submit counted as successful; the error is
                        // swallowed.
                        lock (this) LoadReseredData();
                    }
                    catch { }

                    CamoryUI.CUI.ShowNoticeMessageBox("提交成功！");

                    Tab = ReservationTabs.Records;
                }
                else
                {
                    CamoryUI.CUI.ShowErrorMessageBox("糟糕，提交失败了，请联系人工客服！");
                }
            }
            catch
            {
                CamoryUI.CUI.ShowErrorMessageBox("糟糕，提交失败了，请联系人工客服！");
            }
        }
    }

    /// <summary>
    /// 预约数据。
    /// </summary>
    public class ReservationData
    {
        /// <summary>
        /// Per-user key, so each user's records sit in one list; the short JSON names below are
        /// what is stored, so changing one leaves existing records unread for that field.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public static string Key => "ReservationData_" + UserVm.Default.UserID;
        /// <summary>
        /// 联系方式。
        /// </summary>
        [Newtonsoft.Json.JsonProperty("ci")]
        public string ContactInformation { get; set; }

        /// <summary>
        /// 预约时间。
        /// </summary>
        [Newtonsoft.Json.JsonProperty("rt")]
        public System.DateTime ReservationTime { get; set; }

        /// <summary>
        /// 问题描述。
        /// </summary>
        [Newtonsoft.Json.JsonProperty("pd")]
        public string ProblemDescription { get; set; }

        /// <summary>
        /// 状态。
        /// </summary>
        [Newtonsoft.Json.JsonProperty("s")]
        public ReservationStates State { get; set; }

        /// <summary>
        /// 状态描述。
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public string StateDesc
        {
            get
            {
                // Any state outside the three listed maps to 未知.
                switch (State)
                {
                    case ReservationStates.Unprocessed: return "未处理";
                    case ReservationStates.Processing: return "正在处理";
                    case ReservationStates.Processed: return "已经处理";
                    default: return "未知";
                }
            }
        }
    }

    /// <summary>
    /// Marker type with no instance data: a booking is recorded by the key alone, built from the
    /// slot time to the minute and the user ID, and the one shared Instance is stored as its value.
    /// </summary>
    public class ReservationDataA
    {
        /// <summary>
        /// Passed to TrySet along with each marker key.
        /// </summary>
        public static int DeleteAfterDays => 10;

        public static string GetKey(DateTime time) => GetPrefix(time) + UserVm.Default.UserID;
        /// <summary>
        /// Minute precision means two times within the same minute share one prefix and so one
        /// taken count.
        /// </summary>
        public static string GetPrefix(DateTime time) => $"{GetPrefix()}{time:yyyyMMddHHmm}_";

        public static string GetPrefix() => $"ReservationDataA_";

        public static ReservationDataA Instance { get; } = new ReservationDataA();
    }
}
