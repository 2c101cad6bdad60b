/*
 * Marks a file as coming from the Internet by writing a Zone.Identifier alternate data stream onto
 * it. ZoneId 3 is the Internet zone, which Windows uses to treat the file as downloaded content.
 */
using System;
using System.IO;
using Microsoft.Win32.SafeHandles;
using PritaTo.Client.Common;
using static PritaTo.Client.Common.Win32;

namespace PritaTo.OutlookAddin
{
    public static class FileInfoExtensions
    {
        private const string ZoneIdentifierStreamName = "Zone.Identifier";

        public static void Block(this FileInfo file)
        {
            try
            {
                // The file-name-colon-stream-name path addresses the alternate stream, and
                // CreateAlways replaces any zone stream already present.
                using (SafeFileHandle fh = Win32.CreateFile(file.FullName + ":" + ZoneIdentifierStreamName, EFileAccess.GenericWrite, EFileShare.Read, IntPtr.Zero, ECreationDisposition.CreateAlways, EFileAttributes.Normal, IntPtr.Zero))
                using (FileStream zoneFileStream = new FileStream(fh, FileAccess.Write))
                using (StreamWriter zoneFileWriter = new StreamWriter(zoneFileStream))
                    zoneFileWriter.Write("[ZoneTransfer]\nZoneId=3" + " ");
            }
            catch (Exception ex)
            {
                // Failures are only logged, so Block never throws to its caller.
                ErrorHandling.Log(ex);
            }
        }

    }

}
