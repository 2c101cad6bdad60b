/*
 * Callback for a download failure on a reader stream; the out flag requests a retry.
 */
using System;

namespace PritaTo.Client.Common
{
    public delegate void DownloadErrorHandler(RemoteStorageReaderStream sender, Exception ex, out bool retry);
}
