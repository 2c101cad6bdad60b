/*
 * Asks the service whether a newer build of the product exists and, when one does, downloads,
 * verifies and runs its installer. Subclasses supply only the product and the user agent, and
 * InstallUpdateIfAvailable does the rest in one pass. Progress is recorded as an InstallStatus
 * plus a last-check time, in the per-machine or per-user state chosen by the install scope.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using PritaTo.Client.Common.DataContracts;
using PritaTo.Client.Common.Client;
using PritaTo.Client.Common.MessageContracts;
using PritaTo.Client.Common.Enums;
using System.Reflection;

namespace PritaTo.Client.Common.AutoUpdate
{
    public abstract class AutoUpdateHandler
    {
        private InstallationDetails _installDetails;

        public AutoUpdateHandler(InstallationDetails installDetails)
        {
            _installDetails = installDetails;
        }

        protected abstract Product Product { get; }

        protected abstract string UserAgent { get; }

        /// <summary>
        /// Moves the status through Checking, Downloading and Installing to UpToDate, or to Error
        /// on a bad signature or any exception. Every failure is traced and swallowed, so no
        /// exception ever reaches the caller.
        /// </summary>
        public void InstallUpdateIfAvailable(Uri serverUrl, string partyId)
        {
            try
            {
                CurrentScopeState.LastCheckForUpdate = DateTime.Now;
                CurrentScopeState.LastUpdateStatus = InstallStatus.Checking;

                using (var service = new PritaToClient(serverUrl, partyId, UserAgent))
                {
                    var downloads = service.Downloads.GetDownload(new GetDownloadRequest()
                    {
                        Product = Product,
                        OutlookVersion = _installDetails == null || String.IsNullOrEmpty(_installDetails.OutlookVersion) ? null : _installDetails.OutlookVersion,
                        ObjectID = partyId
                    });

                    Download download = downloads.Download;

                    // The running assembly's version stands for the installed build. Only a
                    // strictly greater server version starts an update; an equal or older one
                    // counts as up to date.
                    DataContracts.Version installedVersion = DataContracts.Version.Parse(Assembly.GetExecutingAssembly().GetName().Version.ToString());

                    if (download.Version.CompareTo(installedVersion) > 0)
                    {
                        Trace.WriteLine("New version available: " + download.Version.ToString());
                        CurrentScopeState.LastUpdateStatus = InstallStatus.Downloading;

                        string updatePath = TempFileManager.GetTempFilePath(download.FileName);

                        // This sets the protocol for the whole process, not just this request,
                        // before the installer download starts.
                        ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

                        //Create the request for the data file
                        HttpWebRequest request = (HttpWebRequest)WebRequest.Create(download.DownloadUrl);
                        using (var response = request.GetResponse())
                        {
                            //Just copy the stream to our temporary disk space file
                            using (var responseStream = response.GetResponseStream())
                            using (var diskSpaceFile = new FileStream(updatePath, FileMode.Create, FileAccess.Write))
                            {
                                StreamHelper.CopyStream(diskSpaceFile, responseStream, null);
                            }
                        }

                        CurrentScopeState.LastUpdateStatus = InstallStatus.Installing;

                        // The installer is checked against the public key of the certificate in
                        // the resources. An RSA signature over a SHA-1 hash of the whole file must
                        // match download.Signature; otherwise the status is Error and the file is
                        // never run.
                        X509Certificate2 cert = new X509Certificate2(Resources.UpdaterCertPublic);
                        RSACryptoServiceProvider rsaCSP = (RSACryptoServiceProvider)cert.PublicKey.Key;

                        //Verify that the Digital signature is valid
                        using (FileStream downloadedInstaller = new FileStream(updatePath, FileMode.Open, FileAccess.Read))
                        using (MemoryStream checkStream = new MemoryStream())
                        {
                            //We need to convert the stream into a byte array
                            StreamHelper.CopyStream(checkStream, downloadedInstaller, null);
                            if (!rsaCSP.VerifyData(checkStream.ToArray(), new SHA1CryptoServiceProvider(), download.Signature))
                            {
                                CurrentScopeState.LastUpdateStatus = InstallStatus.Error;
                                Trace.WriteLine("Digital signature invalid on downloaded software update.  Update not installed.");
                                return;
                            }
                        }
                        // When the server gives no arguments, the installer runs with /silent.
                        string arguments = String.IsNullOrEmpty(downloads.Download.InstallArguments) ? "/silent" : downloads.Download.InstallArguments;

                        // Waits at most 1,800,000 ms, which is thirty minutes. The status becomes
                        // UpToDate once the wait returns, whether the installer exited or the time
                        // ran out.
                        Process.Start(new ProcessStartInfo(updatePath, arguments)).WaitForExit(1800000);

                        CurrentScopeState.LastUpdateStatus = InstallStatus.UpToDate;
                    }
                    else
                    {
                        CurrentScopeState.LastUpdateStatus = InstallStatus.UpToDate;
                    }
                }
            }
            catch (Exception ex)
            {
                // The status write is guarded as well, so a failure while recording the error
                // can't escape the method.
                try
                {
                    CurrentScopeState.LastUpdateStatus = InstallStatus.Error;
                    Trace.WriteLine(ex.ToString());
                }
                catch
                {
                    // Dont want to try anything in a double-exception situation
                }
            }
        }

        private PritaToState CurrentScopeState
        {
            get
            {
                // AllUsers installs report into the machine-wide state; PerUser and Unknown report
                // into the current user's.
                return _installDetails.Scope == InstallScope.AllUsers ? PritaToState.LocalMachine : PritaToState.CurrentUser;
            }
        }
    }
}
