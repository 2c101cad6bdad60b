/*
 * Streams a stored object to and from a remote service in segments over HTTP. The reader gets an
 * ordered list of segment URLs and a total size, either from a GetStorageObject message or from
 * the caller. It reads each URL's response body in turn, and after a failure it reopens the
 * current segment and skips what it already returned. The writer asks the service for one segment
 * at a time with PutStorageObject, fills a buffer of the returned chunk size, and hands each full
 * or flushed buffer to a background task that uploads it with the returned verb. Uploads run
 * concurrently and share _position, _aborted and the lock on _uploadTasks with the writing thread.
 */
using PritaTo.Client.Common.Client;
using PritaTo.Client.Common.MessageContracts;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;

namespace PritaTo.Client.Common
{
    /// <summary>
    /// Forward-only read stream over the concatenated segments; Length is the total size given up
    /// front and Position counts the bytes returned by Read.
    /// </summary>
    public class RemoteStorageReaderStream : Stream
    {
        /// <summary>
        /// Number of failed attempts tolerated within one Read call before DownloadError is
        /// consulted; with 5, the sixth failure in the same call goes to the handler.
        /// </summary>
        public int MaxErrors { get; set; } = 5;

        PritaToClient _pt;
        string _objectId;

        long _position;
        long _length;

        public event DownloadErrorHandler DownloadError;

        /// <summary>
        /// Fetches the segment list but opens no connection; the first Read does that because
        /// _responseStream is still null.
        /// </summary>
        public RemoteStorageReaderStream(PritaToClient pt, string objectId)
        {
            _pt = pt;
            _objectId = objectId;
            InitDownload();
        }

        /// <summary>
        /// Uses the caller's URL list and total size and opens the first segment at once, so a
        /// failing first request throws from the constructor.
        /// </summary>
        public RemoteStorageReaderStream(List<string> downloadUrls, long length)
        {
            _position = 0;
            _length = length;
            _currentSegment = 0;
            _urls = downloadUrls;

            BeginRequest();
        }

        private void InitDownload()
        {
            _position = 0;

            // The reply is dynamic, so DownloadUrls and TotalSize are bound at run time and a
            // missing member fails only when this runs.
            dynamic obj = _pt.Messages.GetStorageObject(new GetStorageObjectRequest()
            {
                StorageObjectID = _objectId
            });

            _urls = obj.DownloadUrls;
            _length = obj.TotalSize;
            _currentSegment = 0;
        }

        List<string> _urls;
        int _currentSegment;
        /// <summary>
        /// Bytes of the current segment already returned to callers; BeginRequest skips this many
        /// on reopen, and the count resets to 0 when reading moves to the next segment.
        /// </summary>
        long _segmentBytesRead;

        HttpWebRequest _request;
        Stream _responseStream;

        /// <summary>
        /// Always requests the segment at _currentSegment from its start; a retry after a
        /// mid-segment failure skips the bytes of that segment already returned to the caller.
        /// </summary>
        private void BeginRequest()
        {
            // Sets the process-wide protocol to TLS 1.2 only, before each request.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

            _request = (HttpWebRequest)HttpWebRequest.Create(_urls[_currentSegment]);
            HttpWebResponse response = (HttpWebResponse)_request.GetResponse();
            if (response.StatusCode != HttpStatusCode.OK)
                throw new ApplicationException("Download server returned error code: " + ((int)response.StatusCode).ToString());

            _responseStream = response.GetResponseStream();

            // Example: a failure after 10000 bytes of a segment makes the reopened response
            // discard 4096, 4096 and 1808 bytes before reads resume.
            long toSkip = _segmentBytesRead;
            byte[] skip = new byte[4096];
            while (toSkip > 0)
            {
                int n = _responseStream.Read(skip, 0, (int)Math.Min(skip.Length, toSkip));
                if (n == 0)
                    throw new IOException("Segment ended before the resume point.");
                toSkip -= n;
            }
        }

        protected override void Dispose(bool disposing)
        {
            // Errors from closing the response are swallowed here.
            base.Dispose(disposing);

            try
            {
                if (_responseStream != null)
                {
                    _responseStream.Dispose();
                    _responseStream = null;
                }
            }
            catch { }
        }

        public override bool CanRead => true;

        public override bool CanSeek => false;

        public override bool CanWrite => false;

        public override void Flush()
        {
        }

        public override long Length
        {
            get { return _length; }
        }

        public override long Position
        {
            get
            {
                return _position; ;
            }
            set
            {
                throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Returns up to count bytes from the current segment and moves to the next URL when a
        /// segment ends; a return of 0 means the segments are exhausted. A failed attempt drops the
        /// response and loops, so the retry reopens the segment through BeginRequest, and data from
        /// the failed attempt is not counted.
        /// </summary>
        public override int Read(byte[] buffer, int offset, int count)
        {
            int errors = 0;

            int bytesRead;

            while (true)
            {
                bytesRead = 0;

                try
                {
                    if (_responseStream == null)
                        BeginRequest();
                    bytesRead = _responseStream.Read(buffer, offset, count);
                    // A zero-byte read marks the end of this segment; the next one is opened and
                    // read within the same call, so a segment boundary does not by itself end the
                    // stream.
                    if (bytesRead == 0)
                    {
                        _currentSegment++;
                        _segmentBytesRead = 0;

                        if (_currentSegment < _urls.Count)
                        {
                            BeginRequest();
                            bytesRead = _responseStream.Read(buffer, offset, count);
                        }
                    }
                }
                catch (Exception ex)
                {
                    errors++;

                    // Once the local tolerance is used up, the handler may ask for another round
                    // with a fresh error count; with no handler, or if it declines, the exception
                    // reaches the caller.
                    if (errors > MaxErrors)
                    {
                        if (DownloadError != null)
                        {
                            bool retry;
                            DownloadError(this, ex, out retry);

                            if (retry)
                            {
                                // Dropping the stream makes the next loop pass reopen the current
                                // segment and skip the bytes already returned.
                                _responseStream = null;
                                errors = 0;
                                continue;
                            }
                        }

                        throw;
                    }
                    else
                    {
                        // Below the limit, dropping the stream makes the next pass reconnect to
                        // the current segment.
                        _responseStream = null;
                        continue;
                    }
                }

                break;
            }

            // Only bytes actually handed to the caller advance both counters, which keeps the
            // resume offset exact.
            _position += bytesRead;
            _segmentBytesRead += bytesRead;

            return bytesRead;
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            throw new NotSupportedException();
        }

        public override void SetLength(long value)
        {
            throw new NotSupportedException();
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// Write-only stream that uploads data as a chain of remote segments. ObjectID changes as each
    /// segment is created, and Length equals Position, which counts bytes written to upload request
    /// streams rather than bytes accepted by Write.
    /// </summary>
    public class RemoteStorageWriterStream : Stream
    {
        public event ProgressHandler Progress;

        /// <summary>
        /// Limit on in-flight uploads: with 3, flushing a fourth chunk waits until one of the first
        /// three has finished.
        /// </summary>
        public int MaxConcurrentUploadTasks { get; set; } = 3;

        /// <summary>
        /// Failures of one chunk's upload before UploadError is consulted; with 5, the fifth
        /// failure reaches the handler.
        /// </summary>
        public int MaxErrors { get; set; } = 5;

        PritaToClient _pt;
        string _objectId;

        public string ObjectID
        {
            get { return _objectId; }
        }

        long _position;

        string _uploadUrl;
        string _uploadVerb;

        byte[] _chunkBuffer;
        int _bytesInBuffer;

        /// <summary>
        /// Pending upload tasks; the list is also the lock that guards _position, the _aborted
        /// checks and the per-chunk error handling across tasks.
        /// </summary>
        List<Task> _uploadTasks;
        /// <summary>
        /// Set when an upload was cancelled or the handler declined a retry; the next wait then
        /// drains all tasks and throws OperationCanceledException.
        /// </summary>
        bool _aborted;

        public event UploadErrorHandler UploadError;

        public RemoteStorageWriterStream(PritaToClient pt)
        {
            _uploadTasks = new List<Task>();
            _pt = pt;
            // Requests the first segment at once, so the constructor calls the service and fails
            // if that call fails.
            StartNextSegment();
        }

        protected override void Dispose(bool disposing)
        {
            // Disposing uploads any buffered bytes and waits for every pending task, so upload
            // errors surface from Dispose.
            Flush(true);
            base.Dispose(disposing);
        }

        public override bool CanRead => false;

        public override bool CanSeek => false;

        public override bool CanWrite => true;

        public override void Flush()
        {
            Flush(true);
        }

        /// <summary>
        /// Throttles first, then detaches the filled or partial buffer into a background upload so
        /// the caller can keep writing. Clearing _chunkBuffer and _uploadUrl makes the next Write
        /// request a new segment, so an explicit Flush with a partial buffer ends that segment
        /// short.
        /// </summary>
        protected void Flush(bool waitForFinish)
        {
            WaitForUploadTask(false);

            if (_bytesInBuffer > 0)
            {
                byte[] completedChunkBuffer = _chunkBuffer;
                int completedChunkSize = _bytesInBuffer;
                string url = _uploadUrl;

                _uploadUrl = null;
                _bytesInBuffer = 0;
                _chunkBuffer = null;

                Task task = Task.Factory.StartNew(() =>
                {
                    // Retries the same buffer and URL in a loop; error counting and the abort
                    // check run under the lock, so tasks do not interleave while deciding.
                    int errors = 0;

                    while (true)
                    {
                        try
                        {
                            WriteBufferToRemoteStream(completedChunkBuffer, completedChunkSize, url);
                        }
                        catch (OperationCanceledException)
                        {
                            _aborted = true;
                            throw;
                        }
                        catch (Exception ex)
                        {
                            lock (_uploadTasks)
                            {
                                // If another task has already aborted, this one stops and
                                // completes without an error.
                                if (_aborted)
                                    break;

                                errors++;

                                if (errors >= MaxErrors)
                                {
                                    if (UploadError != null)
                                    {
                                        bool retry;
                                        UploadError(this, ex, out retry);

                                        if (retry)
                                        {
                                            errors = 0;
                                            continue;
                                        }
                                        else
                                            _aborted = true;
                                    }

                                    // With no handler, the task fails with IOException while
                                    // _aborted stays false, so the failure surfaces through
                                    // VerifyTaskSuccess rather than as a cancellation.
                                    throw new IOException("Upload failed: " + ex.Message, ex);
                                }
                            }
                            
                            continue;
                        }

                        break;
                    }
                });

                _uploadTasks.Add(task);
            }

            if (waitForFinish)
                WaitForUploadTask(true);
        }

        /// <summary>
        /// With all set, this waits for every task and throws the first failure found; otherwise it
        /// waits for one task, and only when the limit is reached. The list is cleared even when
        /// verification throws, so a later wait does not report the same failures again.
        /// </summary>
        private void WaitForUploadTask(bool all)
        {
            // After an abort, the remaining tasks are drained and their outcomes ignored, and the
            // caller gets OperationCanceledException.
            if (_aborted)
            {
                try
                {
                    Task.WaitAll(_uploadTasks.ToArray());
                }
                catch { }
                finally
                {
                    _uploadTasks.Clear();
                }

                throw new OperationCanceledException("Aborted by user.");
            }
            else
            {
                if (_uploadTasks.Count == 0)
                    return;

                if (all)
                {
                    try
                    {
                        try
                        {
                            Task.WaitAll(_uploadTasks.ToArray());
                        }
                        catch (AggregateException) { }

                        foreach (var task in _uploadTasks)
                            VerifyTaskSuccess(task);
                    }
                    finally
                    {
                        _uploadTasks.Clear();
                    }
                }
                else if (_uploadTasks.Count >= MaxConcurrentUploadTasks)
                {
                    int i = Task.WaitAny(_uploadTasks.ToArray());
                    var task = _uploadTasks[i];
                    _uploadTasks.RemoveAt(i);
                    VerifyTaskSuccess(task);
                }
            }
        }

        /// <summary>
        /// Unwraps a single inner exception; cancellations are rethrown unchanged and anything else
        /// is wrapped in IOException.
        /// </summary>
        private void VerifyTaskSuccess(Task task)
        {
            Exception ex = task.Exception;
            task.Dispose();

            if (ex != null)
            {
                if (task.Exception is AggregateException && ((AggregateException)task.Exception).InnerExceptions.Count == 1)
                    ex = task.Exception.InnerExceptions.First();
                if (ex is OperationCanceledException)
                    throw ex;
                throw new IOException("Error uploading data: " + ex.Message, ex);
            }
        }

        public override long Length
        {
            get { return _position; }
        }

        public override long Position
        {
            get
            {
                return _position;
            }
            set
            {
                throw new NotSupportedException();
            }
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            throw new NotSupportedException();
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            throw new NotSupportedException();
        }

        public override void SetLength(long value)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Copies into the chunk buffer, flushing each time it fills, until count is used up.
        /// Example: a chunk size of 100 with 80 bytes buffered and a 50-byte write copies 20,
        /// flushes, requests a new segment, then copies the other 30. The body runs at least once,
        /// so even a zero-byte write starts a segment when none is open.
        /// </summary>
        public override void Write(byte[] buffer, int offset, int count)
        {
            do
            {
                if (_chunkBuffer == null)
                    StartNextSegment();

                int freeBytes = _chunkBuffer.Length - _bytesInBuffer;
                int bytesToWrite = Math.Min(count, freeBytes);

                Buffer.BlockCopy(buffer, offset, _chunkBuffer, _bytesInBuffer, bytesToWrite);

                _bytesInBuffer += bytesToWrite;
                offset += bytesToWrite;
                count -= bytesToWrite;

                if (_bytesInBuffer >= _chunkBuffer.Length)
                    Flush(false);
            }
            while (count > 0);
        }

        private void StartNextSegment()
        {
            // Appends a segment to the current object ID, which is null before the first call,
            // then adopts the returned ID, upload URL, verb and a fresh buffer of the returned
            // chunk size, all bound at run time.
            dynamic newStorageSegment = _pt.Messages.PutStorageObject(new PutStorageObjectRequest()
            {
                AppendToStorageObjectID = _objectId
            });

            _objectId = newStorageSegment.StorageObjectID;
            _uploadUrl = newStorageSegment.UploadUrl;
            _uploadVerb = newStorageSegment.UploadVerb;
            _chunkBuffer = new byte[newStorageSegment.ChunkSize];
            _bytesInBuffer = 0;
        }

        /// <summary>
        /// Sends one chunk as a single request with a fixed content length, written in 64 KiB
        /// slices; a 200 KiB chunk goes out as 64, 64, 64 and 8 KiB. Each slice is added to
        /// _position before Progress is raised with the running total across all tasks, and any
        /// failure removes this chunk's counted bytes again so that a retry can add them back.
        /// </summary>
        private void WriteBufferToRemoteStream(byte[] buffer, int size, string url)
        {
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

            HttpWebRequest request = (HttpWebRequest)HttpWebRequest.Create(url);
            request.AllowWriteStreamBuffering = false;
            request.ContentLength = size;
            request.AllowAutoRedirect = false;
            request.Method = _uploadVerb;
            request.UserAgent = _pt.UserAgent;
            // One hour, 3,600,000 ms, is used for both the overall timeout and the read/write
            // timeout.
            request.Timeout = (int)TimeSpan.FromHours(1).TotalMilliseconds;
            request.ReadWriteTimeout = request.Timeout;

            OperationCanceledException ex2 = null;

            try
            {
                using (Stream dataStream = request.GetRequestStream())
                {
                    try
                    {
                        const int bufferSize = 64 * 1024;
                        int offset = 0;

                        while (offset < size)
                        {
                            try
                            {
                                int tempSize = Math.Min(size - offset, bufferSize);
                                dataStream.Write(buffer, offset, tempSize);

                                lock (_uploadTasks)
                                    _position += tempSize;

                                if (Progress != null)
                                    Progress(_position);
                            }
                            catch
                            {
                                // The failed slice was not yet counted, so removing offset undoes
                                // exactly the slices already added.
                                lock (_uploadTasks)
                                    _position -= offset;

                                throw;
                            }

                            offset += bufferSize;
                        }
                    }
                    catch (OperationCanceledException ex)
                    {
                        // A cancellation is held rather than rethrown; if closing the request
                        // stream then throws, the outer catch reports the cancellation instead of
                        // the close error.
                        ex2 = ex;
                    }
                }
            }
            catch (Exception e)
            {
                if (ex2 != null)
                    throw new OperationCanceledException(ex2.Message, ex2);
                else if (e.GetType().ToString().Contains("AssertFailedException"))
                    throw new Exception(e.Message, e);
                else
                    throw;
            }

            try
            {
                // The response body is read to the end and discarded.
                WebResponse res = request.GetResponse();
                using (Stream responseStream = res.GetResponseStream())
                {
                    byte[] tmp = new byte[4096];
                    while (responseStream.Read(tmp, 0, tmp.Length) > 0)
                    {
                        // Do nothing
                    };
                }
            }
            catch
            {
                // A failure while getting or reading the response counts the whole chunk as not
                // written.
                lock (_uploadTasks)
                    _position -= size;

                throw;
            }
        }
    }
}
