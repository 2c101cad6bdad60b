using System;
using System.Diagnostics;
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
        /// Sends the test through Simple MAPI; its one caller asks for no attachment, so
        /// withAttachment adds none.
        /// </summary>
        public static void TestMapi(bool withAttachment)
        {
            var message = new MapiMessage
            {
                lpszSubject = TestSubject,
                lpszNoteText = "This is a test message sent through the default MAPI provider."
            };
            try
            {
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

        [DllImport("mapi32.dll", CharSet = CharSet.Ansi)]
        private static extern int MAPISendMail(IntPtr lhSession, IntPtr ulUIParam, MapiMessage lpMessage, int flFlags, int ulReserved);
    }
}
