/*
 * Callback for an upload failure on a writer stream; the out flag requests a retry.
 */
using System;

namespace PritaTo.Client.Common
{
    public delegate void UploadErrorHandler(RemoteStorageWriterStream sender, Exception ex, out bool retry);
}
