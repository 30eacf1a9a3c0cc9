/*
 * Defines the selectable interface languages. Each LanguageType member carries a LanguageAttribute
 * with a display name and region code. A LanguageModel holds one member's numeric value, field
 * name and attribute values as a list entry ordered by that number. ProductInformationModel holds
 * a product name and description.
 */
using System;

namespace DLLErrorRepairCommon.Configs
{
    /// <summary> 可选的界面语言；名称为配置中保存的值 </summary>
    public enum LanguageType
    {
        [Language("简体中文", "zh-CN")]
        CHINESE = 0,
        [Language("English", "en-US")]
        ENGLISH = 1,
    }

    /// <summary>
    /// Restricted to fields, which includes enum members such as those of LanguageType.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class LanguageAttribute : Attribute
    {
        public LanguageAttribute(string displayName, string regionCode)
        {
            DisplayName = displayName;
            RegionCode = regionCode;
        }

        public string DisplayName { get; }

        public string RegionCode { get; }
    }

    /// <summary> 语言列表中的一项，按 LanguageType 的值排序 </summary>
    public class LanguageModel : IComparable<LanguageModel>
    {
        public int Val { get; set; }

        public string FieldName { get; set; }

        public string DisplayName { get; set; }

        public string RegionCode { get; set; }

        /// <summary>
        /// Orders by Val, so CHINESE (0) sorts before ENGLISH (1); a null other counts as smaller,
        /// which places nulls first.
        /// </summary>
        public int CompareTo(LanguageModel other) => other == null ? 1 : Val.CompareTo(other.Val);
    }

    /// <summary> 产品某种语言的名称与介绍 </summary>
    public class ProductInformationModel
    {
        public string ProductName { get; set; }

        public string Description { get; set; }
    }
}
