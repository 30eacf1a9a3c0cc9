/*
 * Base for purchase view models. It holds the personal and enterprise item lists and the selected
 * item, and it carries the dialog Result and CloseAction. It also offers helpers that format a
 * price and request the server prices of every listed item.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using EasyPay.Model;
using GalaSoft.MvvmLight;
using HandyControl.Tools.Extension;

namespace EasyPay.ViewModel
{
    /// <summary> 购买界面的基类：个人与企业套餐、所选套餐和对话框结果 </summary>
    public abstract class VipBaseViewModel : ViewModelBase, IDialogResultable<bool>
    {
        public ObservableCollection<PurchaseItem> ProductsPurchaseItems { get; } = new ObservableCollection<PurchaseItem>();

        public ObservableCollection<PurchaseItem> EnterprisePurchaseItems { get; } = new ObservableCollection<PurchaseItem>();

        private PurchaseItem selectedPurchaseItem;
        public virtual PurchaseItem SelectedPurchaseItem
        {
            get => selectedPurchaseItem;
            // MvvmLight's Set raises PropertyChanged only when the value actually changes.
            set => Set(nameof(SelectedPurchaseItem), ref selectedPurchaseItem, value);
        }

        public bool Result { get; set; }

        public Action CloseAction { get; set; }

        /// <summary> 显示的价格为实付价（最多两位小数），原价为划线价 </summary>
        protected void RepricingProduct(PrivilegeItem item)
        {
            // "0.##" keeps at most two decimals and drops trailing zeros: 29.90 becomes "29.9",
            // 20.0 becomes "20", and 9.999 rounds to "10".
            item.Price = item.DigitalPrice.ToString("0.##");
            if (string.IsNullOrEmpty(item.OriginalPrice))
            {
                // With no original price, the struck-through price equals the paid price.
                item.OriginalPrice = item.Price;
            }
        }

        /// <summary> 首次启动 24 小时内：重新读取所显示套餐的价格 </summary>
        protected async void GetItemPriceById()
        {
            // Personal keys come first, then enterprise keys. Nothing is requested when both lists
            // are empty.
            var ids = ProductsPurchaseItems.Concat(EnterprisePurchaseItems).Select(v => v.Key).ToArray();
            if (ids.Length > 0)
            {
                // Being async void, the method hands control back to its caller at this await, and
                // the caller gets no completion signal.
                await UserAccountHelper.DefaultAccount.GetAllPrivilegeItem(ids);
            }
        }

        /// <summary> 首次启动 24 小时后：优惠结束，重新读取常规价格 </summary>
        protected void GetItemPriceById24Between72()
        {
            // Performs exactly the same reload as GetItemPriceById.
            GetItemPriceById();
        }
    }
}
