namespace TalviTo.DigitalAnalyzer.ServiceTool
{
    // Values of the lane-centers prompt settings (NanoLaneCentersConfig.PromptAccept...): ask the user or not.
    public static class NanoUserInputCustom
    {
        /// <summary>
        /// Stored as integers, so settings hold 0 or 1 rather than a bool.
        /// </summary>
        public const int False = 0;
        public const int True = 1;
    }
}
