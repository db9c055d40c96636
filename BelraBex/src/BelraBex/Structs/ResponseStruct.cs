namespace BelraBex.Structs
{
    /// <summary>The outcome of a save: whether it worked and the caption and message to show.</summary>
    public struct ResponseStruct
    {
        /// <summary>
        /// Left unset, it is 0 and Result is false.
        /// </summary>
        public int ID;
        public bool Result;
        public string CaptionText;
        public string MessageText;
    }
}
