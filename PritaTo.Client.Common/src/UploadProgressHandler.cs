/*
 * Callback that reports upload progress alongside the total, both as long values.
 */
namespace PritaTo.Client.Common
{
    public delegate void UploadProgressHandler(long progress, long total);
}
