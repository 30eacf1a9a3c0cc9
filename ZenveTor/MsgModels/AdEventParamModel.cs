namespace ZenveTor.MsgModels
{
    /// <summary>
    /// Does not implement IEventParamModel, so it cannot be assigned to
    /// ZenveTorParamModel.EventParam.
    /// </summary>
    public class AdEventParamModel
    {
        public string ADPlatform { get; }
        public string ADType { get; }
        public string ADStatus { get; }
        public string ADSource { get; }
    }
}
