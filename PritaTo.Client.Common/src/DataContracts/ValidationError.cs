/*
 * Describes one failed validation: the parameter at fault, a readable message and a
 * ValidationReason code.
 */
using PritaTo.Client.Common.Enums;
using Newtonsoft.Json;

namespace PritaTo.Client.Common.DataContracts
{
    public class ValidationError
    {
        public string Parameter { get; set; }

        public string Message { get; set; }

        public ValidationReason ReasonCode { get; set; }

        /// <summary>
        /// The only constructor takes all three values, so no instance is built without them being
        /// passed.
        /// </summary>
        public ValidationError(string parameter, string message, ValidationReason reason)
        {
            Parameter = parameter;
            Message = message;
            ReasonCode = reason;
        }
    }
}
