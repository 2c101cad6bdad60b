namespace PritaTo.OutlookAddin
{
    /// <summary>
    /// One unit of work queued on the processing window and run there on the UI thread.
    /// </summary>
    public interface IProcessMessageAction
    {
        void Process(SetProgressCallback callback, ProcessMessagesForm processForm);
    }

    public delegate void SetProgressCallback(string message);
}
