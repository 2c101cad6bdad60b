using System;
using System.Collections.Generic;
using PritaTo.Client.Common.DataContracts;
using PritaTo.Client.Common.Enums;
using PritaTo.Client.Common.Client;

namespace PritaTo.Client.Common
{
    /// <summary>
    /// Callbacks that viewing logic uses to drive the message display. Show methods render message
    /// parts, and the Prompt methods ask the user for a shared secret, a phone code, a login or an
    /// SSO login. NewService returns a new disposable client for each request the UI makes.
    /// </summary>
    public interface IViewMessageUI
    {
        /// <summary>
        /// Displays the message.
        /// </summary>
        /// <param name="message"></param>
        void ShowMessage(Message message);

        /// <summary>
        /// This routine will prepare the UI to show the user that
        /// the system has authenticated the sender.  This may impact the
        /// security or composition of the message.
        /// </summary>
        /// <param name="sender"></param>
        void ShowSender(User sender, IEnumerable<AuthenticationMethod> authMethods);

        /// <summary>
        /// Displays the recipient and its organization.
        /// </summary>
        /// <param name="recipient"></param>
        void ShowRecipient(Recipient recipient, Organization org);

        /// <summary>
        /// Displays the message's subject.
        /// </summary>
        /// <param name="subject"></param>
        void ShowSubject(string subject);

        /// <summary>
        /// Displays the recipients of a message.
        /// </summary>
        /// <param name="recipients"></param>
        void ShowRecipients(IEnumerable<Recipient> recipients);

        /// <summary>
        /// Displays the date/time of the message.
        /// </summary>
        /// <param name="dateTime"></param>
        void ShowMessageDateTime(DateTime dateTime);

        /// <summary>
        /// This routine will prepare the UI to show the user the message
        /// body.
        /// </summary>
        /// <param name="body"></param>
        void ShowMessageBody(string body, bool isHtml, IEnumerable<Attachment> attachments);

        /// <summary>
        /// Displays the message attachments.
        /// </summary>
        /// <param name="attachments"></param>
        void ShowAttachments(IEnumerable<Attachment> attachments);

        /// <summary>
        /// Presents the user with the verification question.
        /// </summary>
        /// <param name="question"></param>
        void PromptForSharedSecret(string question);

        /// <summary>
        /// Prompts for the user to enter the verification code.
        /// </summary>
        /// <param name="phoneNumber"></param>
        /// <param name="messageId"></param>
        void PromptForPhoneVerification(PhoneNumber phoneNumber, string messageId);

        /// <summary>
        /// This routine will prepare the UI to show the user the login prompt.
        /// </summary>
        void PromptForLogin();

        /// <summary>
        /// This routine will prepare the UI to show the user the single sign-on login prompt.
        /// </summary>
        void PromptForSSOLogin();

        /// <summary>
        /// Present an error to the user.
        /// </summary>
        /// <param name="error"></param>
        void ShowError(string error);

        /// <summary>
        /// Shows the permissions of a message.
        /// </summary>
        /// <param name="message"></param>
        /// <param name="permissions"></param>
        void ShowPermissions(Message message, MessagePermissions permissions);

        /// <summary>
        /// Shows the total delivery status for a message (delivered, read messages/recipients).
        /// </summary>
        /// <param name="message"></param>
        void ShowMessageStatus(Message message);

        /// <summary>
        /// Creates a new client for requests made by the UI.
        /// </summary>
        PritaToClient NewService();
    }
}
