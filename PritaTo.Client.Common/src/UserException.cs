/*
 * Defines an exception that carries a UserExceptionEnum code next to its message and optional
 * inner exception. The code is fixed at construction and read back through Code.
 */
using System;

namespace PritaTo.Client.Common
{
    [Serializable()]
    public class UserException : Exception
    {
        private UserExceptionEnum _code;

        public UserException(UserExceptionEnum code, string message) : base(message)
        {
            _code = code;
        }

        public UserException(UserExceptionEnum code, string message, Exception inner) : base(message, inner)
        {
            _code = code;
        }

        public UserExceptionEnum Code
        {
            get
            {
                return _code;
            }
        }
    }
}
