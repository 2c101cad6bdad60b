/*
 * Seven boolean flags that say which user fields may be edited and whether an organization move is
 * allowed; unset flags are false.
 */
namespace PritaTo.Client.Common.DataContracts
{
    public class UserPermissions
    {
        public bool EditName { get; set; }

        public bool EditPassword { get; set; }

        public bool EditPhones { get; set; }

        public bool EditPlan { get; set; }

        public bool EditActive { get; set; }

        public bool EditRoles { get; set; }

        public bool MoveOrganization { get; set; }
    }
}
