namespace PritaTo.Client.Common
{
    /// <summary>
    /// Result codes of the native MAPI helper library.
    /// </summary>
    public enum MapiError
    {
        MAPI_OK = 0,
    }
}
