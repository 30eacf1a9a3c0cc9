/*
 * Holds application-wide settings in one shared instance: payment app identifiers, the VIP check,
 * the languages declared on LanguageType and the active UI language. Setting Language picks a
 * LanguageModel, moves the matching XAML resource dictionary to the end of the application's
 * merged dictionaries, then notifies listeners. Assigning a LanguageModel to CurrentItem drives
 * Language; assigning a string only re-selects the item.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace DLLErrorRepairCommon.Configs
{
    public class SettingService : BaseService
    {
        /// <summary>
        /// 单例设计模式
        /// </summary>
        private static SettingService _instance = null;

        public static SettingService Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new SettingService();
                }
                return _instance;
            }
        }

        /// <summary>
        /// 语言切换事件
        /// </summary>
        public delegate void LanguageChangedEvent(string region);
        /// <summary>
        /// Raised at the end of the Language setter with the final culture code, which may be a
        /// fallback rather than the requested one.
        /// </summary>
        public event LanguageChangedEvent LanguageChangedHandler;

        /// <summary>
        /// 购买来源
        /// </summary>
        public string PurchaseSource { get; set; } = "直接购买";

        /// <summary>
        /// 支付宝授权
        /// </summary>
        public readonly string ALIAPPID = "YOUR_ALIPAY_APP_ID";

        /// <summary>
        /// 微信授权
        /// </summary>
        public readonly string WECHATAPPID = "YOUR_WECHAT_APP_ID";
        public readonly string WECHATSECRET = "YOUR_WECHAT_SECRET";

        public bool IsVip
        {
            // False when no user is signed in on the default account, so callers need no null
            // check.
            get { return EasyPay.UserAccountHelper.DefaultAccount.User != null && EasyPay.UserAccountHelper.DefaultAccount.User.IsVIP; }
        }

        /// <summary>
        /// 语言列表
        /// </summary>
        private List<LanguageModel> _languageList;
        public IEnumerable<LanguageModel> LanguageList
        {
            get
            {
                // Built once on first read; only LanguageType values whose field carries a
                // LanguageAttribute are listed, ordered by LanguageModel's default comparison.
                if (_languageList == null)
                {
                    _languageList = new List<LanguageModel>();

                    //由LanguageType得来
                    Type t = typeof(LanguageType);
                    foreach (var v in Enum.GetValues(t))
                    {
                        var attrs = t.GetField(v.ToString()).GetCustomAttributes(typeof(LanguageAttribute), false);
                        if (attrs != null && attrs.Length > 0)
                        {
                            LanguageAttribute languageAttribute = (LanguageAttribute)attrs[0];
                            _languageList.Add(new LanguageModel()
                            {
                                Val = (int)v,
                                FieldName = v.ToString(),
                                DisplayName = languageAttribute.DisplayName,
                                RegionCode = languageAttribute.RegionCode
                            });
                        }
                    }

                    _languageList.Sort();
                }

                return _languageList;
            }
        }

        /// <summary>
        /// 当前选择语言
        /// 值格式：zh-CN...
        /// 配置文件存储格式：CHINESE...
        /// </summary>
        private string _language;
        public string Language
        {
            get
            {
                return _language;
            }
            set
            {
                _language = value;

                // The value must not be null; only the part before the first hyphen is matched, so
                // "zh-CN" becomes "zh" and selects the first item whose RegionCode contains it.
                var region = value.Split('-')[0];
                var current = LanguageList.FirstOrDefault(item => item.RegionCode.Contains(region));
                // An unmatched language falls back to en-US, and listeners below receive the
                // fallback.
                if (current == null)
                {
                    _language = "en-US";
                    CurrentItem = _language;
                }
                else if (current != CurrentItem)
                {
                    // current is compared with CurrentItem by reference; on a change the item is
                    // re-selected from the string, which looks it up by exact RegionCode.
                    CurrentItem = _language;
                }

                var resList = new List<ResourceDictionary>();
                foreach (ResourceDictionary d in Application.Current.Resources.MergedDictionaries)
                {
                    resList.Add(d);
                }

                // For example "en-US" gives "Resources/en-US.xaml", which must equal a merged
                // dictionary's Source text exactly.
                var requestedCulture = $@"Resources/{_language}.xaml";
                ResourceDictionary resourceDictionary = null;

                try
                {
                    // A merged dictionary with no Source is passed over.
                    resourceDictionary = resList.FirstOrDefault(d => d.Source != null && d.Source.OriginalString.Equals(requestedCulture));
                }
                catch (Exception)
                { }

                if (resourceDictionary == null)
                {
                    //如果获取失败，则设置成中文，然后再查一遍
                    requestedCulture = @"Resources/zh-CN.xaml";
                    resourceDictionary = resList.FirstOrDefault(d => d.Source != null && d.Source.OriginalString.Equals(requestedCulture));
                }

                // Removing and re-adding moves the dictionary to the end of the merged list, and
                // WPF resolves a key from the last merged dictionary first, so this language's
                // strings take precedence.
                Application.Current.Resources.MergedDictionaries.Remove(resourceDictionary);
                Application.Current.Resources.MergedDictionaries.Add(resourceDictionary);

                LanguageChangedHandler?.Invoke(_language);
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// 当前选择语言关联的LanguageModel
        /// </summary>
        private LanguageModel _currentItem;
        /// <summary>
        /// Typed as object so a binding can assign either a culture string or a LanguageModel; any
        /// other value only raises PropertyChanged.
        /// </summary>
        public object CurrentItem
        {
            get
            {
                if (_currentItem == null)
                {
                    // Looked up by exact match with Language; if nothing matches it stays null and
                    // the lookup repeats on the next read.
                    _currentItem = LanguageList.FirstOrDefault(item => item.RegionCode.Equals(Language));
                }
                return _currentItem;
            }
            set
            {
                if (value is string item)
                {
                    // A string only re-selects the item; it does not change Language or the
                    // resources.
                    _currentItem = LanguageList.FirstOrDefault(i => i.RegionCode.Equals(item));
                }
                else if (value is LanguageModel lm)
                {
                    // Language is set first, so its resource swap and notifications run before
                    // this item is stored.
                    Language = lm.RegionCode;
                    _currentItem = lm;
                }

                OnPropertyChanged();
            }
        }
    }
}
