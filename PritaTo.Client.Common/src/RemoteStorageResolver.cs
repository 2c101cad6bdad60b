/*
 * Resolves each storage object ID to a RemoteStorageReaderStream built on the given PritaToClient,
 * and reports every object as remote.
 */
using PritaTo.Client.Common.Client;
using System.IO;

namespace PritaTo.Client.Common
{
    public class RemoteStorageResolver : IStorageObjectResolver
    {
        private PritaToClient _pt;
        public RemoteStorageResolver(PritaToClient pt)
        {
            this._pt = pt;
        }
        /// <summary>
        /// Each call creates a new stream.
        /// </summary>
        public virtual Stream GetObjectStream(string objectId)
        {
            return new RemoteStorageReaderStream(this._pt, objectId);
        }

        public virtual bool IsRemoteObject(string objectId)
        {
            return true;
        }
    }
}
