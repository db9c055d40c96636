namespace BelraBex
{
    /// <summary>
    /// An HTML document.
    /// </summary>
    public class SdhHTMLDoc
    {
        /// <summary>Current: what is owed now; Custom: what happened in a chosen period.</summary>
        public enum StatementType { Current, Custom }
    }
}
