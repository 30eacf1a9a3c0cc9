using System.Collections.Generic;

namespace DLLErrorRepairCommon.ABTest
{
    /// <summary> 一个 A/B 测试的配置：isOpen 为 "1" 时按 ab_config 中各组的比例分组 </summary>
    public class ABTestModel
    {
        public string isOpen { get; set; }

        /// <summary> 每项一个组：组名与比例，例如 {"a":"0.5"} </summary>
        public List<Dictionary<string, string>> ab_config { get; set; }
    }
}
