using System.Linq;
using PritaTo.Client.Common.Enums;

namespace PritaTo.Client.Common
{
    public static class AuthenticationMask
    {
        /// <summary>
        /// Counts the distinct authentication methods established, ignoring NotSet.
        /// </summary>
        public static int ComputeNumFactors(AuthenticationMethod[] methods)
        {
            if (methods == null)
            {
                return 0;
            }

            return methods.Where(m => m != AuthenticationMethod.NotSet).Distinct().Count();
        }
    }
}
