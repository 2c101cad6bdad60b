/*
 * Callback that reports progress as a single long value.
 */
namespace PritaTo.Client.Common
{
    public delegate void ProgressHandler(long progress);
}
