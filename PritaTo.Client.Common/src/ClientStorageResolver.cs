/*
 * Lets storage lookups open local files as well as remote objects, choosing by the prefix of the
 * object ID.
 */
using System;
using System.IO;
using PritaTo.Client.Common.Client;

namespace PritaTo.Client.Common
{
    /// <summary>
    /// Resolves "file://" object IDs to local files and every other ID to remote storage.
    /// </summary>
    public class ClientStorageResolver : RemoteStorageResolver
    {
        private const string FilePrefix = "file://";

        public ClientStorageResolver(PritaToClient pt)
            : base(pt)
        {
        }

        public override bool IsRemoteObject(string objectId)
        {
            return !objectId.StartsWith(FilePrefix, StringComparison.OrdinalIgnoreCase);
        }

        public override Stream GetObjectStream(string objectId)
        {
            if (IsRemoteObject(objectId))
            {
                return base.GetObjectStream(objectId);
            }
            return new FileStream(objectId.Substring(FilePrefix.Length), FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete);
        }
    }
}
