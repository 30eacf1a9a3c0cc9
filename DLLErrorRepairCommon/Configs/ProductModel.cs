/*
 * Describes a product deserialized from JSON with Newtonsoft.Json, holding a link, per-language
 * text keyed by culture code and a Base64 thumbnail. DisplayName and Description are UI-bound
 * values that raise PropertyChanged on every assignment, and ThumbBitmapSource turns the Base64
 * text into a WPF image for display.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Runtime.CompilerServices;
using System.Windows.Media.Imaging;

namespace DLLErrorRepairCommon.Configs
{
    /// <summary>
    /// 产品信息
    /// </summary>
    public class ProductModel : INotifyPropertyChanged
    {
        /// <summary>
        /// 字段名
        /// 卡巴斯基、国家工商总局、教育部 等
        /// </summary>
        [JsonProperty("FieldName")]
        public string FieldName { get; set; }

        /// <summary>
        /// 超链接
        /// </summary>
        [JsonProperty("ProductHyperLink")]
        public string ProductHyperLink { get; set; }

        /// <summary>
        /// 产品信息
        /// key:格式zh-CN
        /// </summary>
        [JsonProperty("MultiLanguageDictionary")]
        public Dictionary<string, ProductInformationModel> MultiLanguageDictionary { get; set; }

        /// <summary>
        /// 缩略图
        /// </summary>
        [JsonProperty("ThumbBase64")]
        public string ThumbBase64 { get; set; }

        /// <summary>
        /// UI显示绑定的数据
        /// 产品名称
        /// </summary>
        private string _displayName;
        /// <summary>
        /// Raises PropertyChanged even when the new value equals the old one; the JSON-mapped
        /// properties above raise nothing.
        /// </summary>
        public string DisplayName
        {
            get { return _displayName; }
            set
            {
                _displayName = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(DisplayName)));
            }
        }

        /// <summary>
        /// 产品描述
        /// </summary>
        private string _description;
        public string Description
        {
            get { return _description; }
            set
            {
                _description = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Description)));
            }
        }

        /// <summary>
        /// 产品的缩略图
        /// </summary>
        public BitmapSource ThumbBitmapSource
        {
            get
            {
                // Null, empty or whitespace-only Base64 gives no image rather than a decode error.
                if (string.IsNullOrWhiteSpace(ThumbBase64))
                {
                    return null;
                }

                // Each read decodes anew and returns a new BitmapImage; text that is not valid
                // Base64 makes Convert.FromBase64String throw FormatException.
                byte[] imgBuffer = Convert.FromBase64String(ThumbBase64);
                BitmapImage bmpImg = new BitmapImage();
                // BitmapImage only accepts its source between BeginInit and EndInit, so the stream
                // must be set inside this pair.
                bmpImg.BeginInit();
                bmpImg.StreamSource = new MemoryStream(imgBuffer);
                bmpImg.EndInit();
                return bmpImg;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
