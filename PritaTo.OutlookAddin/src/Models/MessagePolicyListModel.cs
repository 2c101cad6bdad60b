/*
 * Pairs a client version string with the policy models; Policies stays null until assigned.
 */
using PritaTo.Client.Common.Enums;
using System.Collections.Generic;

namespace PritaTo.OutlookAddin.Models
{
    public class MessagePolicyListModel
    {
        public string ClientVersion { get; set; }
        public List<MessagePolicyModel> Policies { get; set; }
    }
}
