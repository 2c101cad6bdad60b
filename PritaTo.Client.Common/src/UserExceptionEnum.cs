/*
 * Numbered user error codes; an invalid email address is code 101.
 */
namespace PritaTo.Client.Common
{
    public enum UserExceptionEnum
    {
        InvalidEmailAddress = 101
    }
}
