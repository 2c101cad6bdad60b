namespace PritaTo.Client.Common.DataContracts
{
    using System.Collections.Generic;

    /// <summary>
    /// Describes a template to be used to generate <see cref="Notification"/> content.
    /// </summary>
    public class NotificationTemplate
    {
        /// <summary>
        /// Gets the template text for <see cref="Notification.Subject"/>.
        /// </summary>
        public string Subject { get; set; }

        /// <summary>
        /// Gets a value indicating whether the <see cref="Subject"/> is allowed in the UI to be modified
        /// by the <see cref="User"/>.
        /// </summary>
        public bool SubjectVisible { get; set; }

        /// <summary>
        /// Gets the template text for <see cref="Notification.BodyPlainText"/>.
        /// </summary>
        public string BodyPlainText { get; set; }

        /// <summary>
        /// Gets a value indicating whether <see cref="BodyPlainText"/> is allowed in the UI to be modified
        /// by the <see cref="User"/>.
        /// </summary>
        public bool BodyPlainTextVisible { get; set; }

        /// <summary>
        /// Gets the template text for <see cref="Notification.BodyHtml"/>.
        /// </summary>
        public string BodyHtml { get; set; }

        /// <summary>
        /// Gets a value indicating whether <see cref="BodyHtml"/> is allowed in the UI to be modified
        /// by the <see cref="User"/>.
        /// </summary>
        public bool BodyHtmlVisible { get; set; }

        /// <summary>
        /// Gets a byte array containing inline attachments to be embedded in <see cref="BodyHtml"/>.
        /// </summary>
        public byte[] Image { get; set; }

        /// <summary>
        /// Gets a mapping of a variable in said template to an explanation in UI-presentable form.
        /// </summary>
        public Dictionary<string, string> VariableDescriptions { get; set; }

        /// <summary>
        /// Gets a list of variables that must be present in the unprocessed template in order
        /// for it to be a valid notification template.
        /// </summary>
        public List<string> RequiredVariables { get; set; }
    }
}
