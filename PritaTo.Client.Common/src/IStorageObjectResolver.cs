/*
 * Tells remote storage objects apart by id and opens a stream for one.
 */
using System.IO;

namespace PritaTo.Client.Common
{
    public interface IStorageObjectResolver
    {
        bool IsRemoteObject(string objectId);

        Stream GetObjectStream(string objectId);
    }
}
