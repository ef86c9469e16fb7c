namespace CorporateEmailFiling.Json
{
    /// <summary>
    /// SharePoint's odata=verbose answer to _api/contextinfo, only what is read of it.
    /// </summary>
    public class JsonRequestNonRecursiveWrapper
    {
        public JsonRequestNonRecursive d { get; set; }
    }

    public class JsonRequestNonRecursive
    {
        public ContextWebInformation getContextWebInformation { get; set; }
    }

    public class ContextWebInformation
    {
        public string WebFullUrl { get; set; }
    }
}
