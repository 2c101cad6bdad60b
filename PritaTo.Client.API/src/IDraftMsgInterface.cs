using PritaTo.Client.Common.Faults;
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.Windows.Forms;

namespace PritaTo.Client.API
{
    /// <summary>
    /// Exposes the methods of the DrafMessage object to COM clients; namely, the Mapi32 intervention.
    /// </summary>
    // This interface will be called through from the Mapi32 module to launch the ReachOut Client Library,
    // and BEHIND that the Common project, that actually composes the message.
    [Guid("873505B2-0299-4BBE-93CC-4872E936D702")]
    public interface IDraftMsgInterface
    {
        /// <summary>
        /// Prompts for sign-in if needed, then saves the draft and opens it in the browser.
        /// Returns TRUE on success and FALSE if sign-in was not completed or the draft was not saved.
        /// </summary>
        bool ShowCompose();
        /// <summary>
        /// Set the subject line for the SDE draft message being composed.
        /// </summary>
        void SetSubject(string subject);
        /// <summary>
        /// Sets the message body for the SDE draft message being composed.
        /// </summary>
        void SetBody(string body);
        /// <summary>
        /// Sets the file attachments for the SDE draft message that will be encrypted when delivered.
        /// </summary>
        void AddAttachment(string fileAttachment);
        /// <summary>
        /// Sets the agent name for logging within the Draft data.
        /// </summary>
        void SetAgentName(string agentName);
        /// <summary>
        /// Add's a recipient to this Draft who (hopefully) is not in the user's address book / email contacts list.
        /// The type of the recipient is of the RecipientType enum (0 = Unknown, 1 = To one-off, 2 = Cc one-off, 3 = Bcc one-off).
        /// </summary>
        void AddRecipient(string address, int type);
    }
}
