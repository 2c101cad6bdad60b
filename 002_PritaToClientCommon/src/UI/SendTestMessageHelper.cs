using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace PritaTo.Client.Common.UI
{
    /// <summary>
    /// Starts a test message through the two ways other programs hand mail to the default mail
    /// program: Simple MAPI (MAPISendMail in mapi32.dll, which calls the registered default MAPI
    /// provider) and a mailto: link.
    /// </summary>
    public static class SendTestMessageHelper
    {
        private const int MAPI_LOGON_UI = 0x00000001;
        private const int MAPI_DIALOG = 0x00000008;
        private const int SUCCESS_SUCCESS = 0;
        private const int MAPI_USER_ABORT = 1;

        private static string TestSubject
        {
            get { return Branding.Current.ProductNameShort + " test message"; }
        }

        /// <summary>
        /// Sends the test through Simple MAPI, with a small text file attached when
        /// withAttachment is set.
        /// </summary>
        public static void TestMapi(bool withAttachment)
        {
            var message = new MapiMessage
            {
                lpszSubject = TestSubject,
                lpszNoteText = "This is a test message sent through the default MAPI provider."
            };
            string attachmentPath = null;
            try
            {
                if (withAttachment)
                {
                    attachmentPath = Path.Combine(Path.GetTempPath(), "TestAttachment.txt");
                    File.WriteAllText(attachmentPath, "This is a test attachment.");
                    var file = new MapiFileDesc { nPosition = -1, lpszPathName = attachmentPath };
                    message.nFileCount = 1;
                    message.lpFiles = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(MapiFileDesc)));
                    Marshal.StructureToPtr(file, message.lpFiles, false);
                }

                int result = MAPISendMail(IntPtr.Zero, IntPtr.Zero, message, MAPI_LOGON_UI | MAPI_DIALOG, 0);
                if (result != SUCCESS_SUCCESS && result != MAPI_USER_ABORT)
                {
                    MessageBox.Show("The default MAPI provider could not send the test message (MAPI error " + result + ").",
                        Branding.Current.ProductNameShort, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
            catch (Exception ex)
            {
                ErrorHandling.Handle(ex);
            }
            finally
            {
                if (message.lpFiles != IntPtr.Zero)
                {
                    Marshal.DestroyStructure(message.lpFiles, typeof(MapiFileDesc));
                    Marshal.FreeHGlobal(message.lpFiles);
                }
            }
        }

        /// <summary>
        /// Opens a mailto: link with a test subject and body, addressed to address when one is given.
        /// </summary>
        public static void TestMailTo(string address)
        {
            try
            {
                Process.Start("mailto:" + address
                    + "?subject=" + Uri.EscapeDataString(TestSubject)
                    + "&body=" + Uri.EscapeDataString("This is a test message sent through the default mailto: handler."));
            }
            catch (Exception ex)
            {
                ErrorHandling.Handle(ex);
            }
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        private class MapiMessage
        {
            public int ulReserved;
            public string lpszSubject;
            public string lpszNoteText;
            public string lpszMessageType;
            public string lpszDateReceived;
            public string lpszConversationID;
            public int flFlags;
            public IntPtr lpOriginator;
            public int nRecipCount;
            public IntPtr lpRecips;
            public int nFileCount;
            public IntPtr lpFiles;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        private class MapiFileDesc
        {
            public int ulReserved;
            public int flFlags;
            public int nPosition;
            public string lpszPathName;
            public string lpszFileName;
            public IntPtr lpFileType;
        }

        [DllImport("mapi32.dll", CharSet = CharSet.Ansi)]
        private static extern int MAPISendMail(IntPtr lhSession, IntPtr ulUIParam, MapiMessage lpMessage, int flFlags, int ulReserved);
    }
}
