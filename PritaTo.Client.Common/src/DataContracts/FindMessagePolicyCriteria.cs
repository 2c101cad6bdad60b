/*
 * Holds the organization ID and two flags used as criteria for finding message policies.
 */
namespace PritaTo.Client.Common.DataContracts
{
    public class FindMessagePolicyCriteria
    {
        public string OrganizationID { get; set; }

        public bool Templates { get; set; }

        public bool IsUsable { get; set; }
    }
}
