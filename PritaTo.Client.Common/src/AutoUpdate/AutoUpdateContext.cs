/*
 * Works out which server and party an update check should use. A per-user install takes the web
 * service URL from the settings and the last used account name. An all-users install reads both
 * from a one-line AutoUpdate.dat in the install folder, and first loosens the file's access rights
 * if it can't be read. SetLastOrganizationIdForAllUsersAutoUpdate writes that line in the form the
 * constructor parses, so the two must change together.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Security.AccessControl;
using System.Security.Principal;

namespace PritaTo.Client.Common.AutoUpdate
{
    public class AutoUpdateContext
    {
        private InstallationDetails _installDetails;

        /// <summary>
        /// Both fields stay null when an all-users install has no data file yet.
        /// </summary>
        private Uri _serverUrl;
        private string _partyId;

        public AutoUpdateContext(InstallationDetails installDetails)
        {
            _installDetails = installDetails;

            switch (installDetails.Scope)
            {
                case InstallScope.PerUser:
                    var user = Account.LastUsedUsername;
                    _serverUrl = new Uri(PritaToSettings.CurrentUser.WebServiceUrl);
                    _partyId = user;
                    break;
                case InstallScope.AllUsers:
                default:
                    var dataFile = AutoUpdateDataFile;
                    if (File.Exists(dataFile))
                    {
                        if (!IsFileReadable(dataFile))
                        {
                            MakeFileReadable(dataFile);
                        }
                        try
                        {
                            using (StreamReader reader = new StreamReader(dataFile))
                            {
                                // ReadLine returns null on an empty file, so Trim throws and the
                                // catch below supplies the defaults.
                                var organization = reader.ReadLine().Trim();
                                var separator = organization.LastIndexOf('/');
                                // A slash alone isn't enough, because the text before the last
                                // slash must be a well-formed absolute URI. A bare id has no
                                // slash, so separator is -1. An id like "a/b" fails the URI test
                                // on "a". Either way the whole line is kept as the party id, and
                                // the server URL comes from the settings.
                                var hasServerUrl = separator > 0 && Uri.IsWellFormedUriString(organization.Substring(0, separator), UriKind.Absolute);

                                _serverUrl = new Uri(hasServerUrl ? organization.Substring(0, separator) : PritaToSettings.CurrentUser.WebServiceUrl);
                                _partyId = hasServerUrl ? organization.Substring(separator + 1) : organization;
                            }
                        }
                        catch (Exception ex)
                        {
                            // Any read or parse failure still leaves a usable server URL and an
                            // empty party id.
                            Trace.WriteLine(ex.ToString());
                            // Keep on trucking for auto-update
                            _serverUrl = new Uri(PritaToSettings.CurrentUser.WebServiceUrl);
                            _partyId = ""; // Account Id
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Probes by opening the file and reading one line. A denied access returns false quietly;
        /// any other failure is traced and also returns false.
        /// </summary>
        private bool IsFileReadable(string fileName)
        {
            try
            {
                using (StreamReader reader = new StreamReader(fileName))
                {
                    reader.ReadLine();
                    return true;
                }
            }
            catch (UnauthorizedAccessException)
            {
                return false;
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Error checking for file readable: " + fileName);
                Trace.WriteLine(ex.ToString());
                return false;

            }
        }

        /// <summary>
        /// Adds a FullControl allow rule for the current Windows identity. Errors are only traced,
        /// so the read that follows may still fail and land in the constructor's catch.
        /// </summary>
        private void MakeFileReadable(string fileName)
        {
            try
            {
                FileSecurity fileSecurity = File.GetAccessControl(fileName);

                String userName = WindowsIdentity.GetCurrent().Name;
                FileSystemRights fileRights = FileSystemRights.FullControl;
                AccessControlType accessControlType = AccessControlType.Allow;

                Trace.WriteLine("Adding FullControl to " + userName  + " for " + fileName);
                fileSecurity.AddAccessRule(new FileSystemAccessRule(userName, fileRights, accessControlType));
                File.SetAccessControl(fileName, fileSecurity);
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Error making file readable: " + fileName);
                Trace.WriteLine(ex.ToString());
            }
        }

        public Uri ServerUrl { get { return _serverUrl; } }

        public string PartyId { get { return _partyId; } }

        /// <summary>
        /// Overwrites the data file with the server and organization for later all-users checks. It
        /// returns without writing when auto-update is off, and throws for any scope other than
        /// AllUsers.
        /// </summary>
        public void SetLastOrganizationIdForAllUsersAutoUpdate(Uri serverUrl, string organizationId)
        {
            if (_installDetails.NoAutoUpdate)
            {
                return;
            }

            if (_installDetails.Scope != InstallScope.AllUsers)
            {
                throw new InvalidOperationException("Cannot set the auto update context when not installed for All Users.");
            }
            using (StreamWriter writer = new StreamWriter(this.AutoUpdateDataFile, false))
            {
                var serverUrlString = serverUrl.ToString();
                // Strips every trailing slash, so a URL given with one still matches the settings
                // URL and no doubled slash appears before the id.
                if (serverUrlString.EndsWith("/"))
                {
                    serverUrlString = serverUrlString.TrimEnd('/');
                }

                string autoupdateValue;
                // A match with the settings URL, ignoring case, stores the id alone, since the
                // constructor falls back to that URL for a bare id.
                if (string.Equals(serverUrlString, PritaToSettings.CurrentUser.WebServiceUrl, StringComparison.InvariantCultureIgnoreCase))
                {
                    autoupdateValue = organizationId;
                }
                else
                {
                    autoupdateValue = serverUrlString + "/" + organizationId;
                }

                writer.WriteLine(autoupdateValue);
            }
        }

        /// <summary>
        /// Always gives InstallPath plus AutoUpdate.dat, and throws for any scope other than
        /// AllUsers, so callers must check the scope first.
        /// </summary>
        private string AutoUpdateDataFile
        {
            get
            {
                if (_installDetails.Scope != InstallScope.AllUsers)
                {
                    throw new InvalidOperationException("Cannot set the auto update context when not installed for All Users.");
                }
                return Path.Combine(_installDetails.InstallPath, "AutoUpdate.dat");
            }
        }
    }
}
