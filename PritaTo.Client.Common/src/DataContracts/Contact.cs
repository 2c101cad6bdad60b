namespace PritaTo.Client.Common.DataContracts
{
    using System;
    using System.Collections.Generic;
    using PritaTo.Client.Common.Enums;

    /// <summary>
    /// Describes an entity in a collection of all <see cref="User"/> objects a <see cref="User"/> has interacted with.
    /// </summary>
    public class Contact
    {
        /// <summary>
        /// Gets the user object the contact refers.
        /// </summary>
        public User User { get; set; }

        /// <summary>
        /// Gets a list of <see cref="RecipientAuthMethod"/> supported by the contact.
        /// </summary>
        public List<RecipientAuthMethod> AvailableAuthMethods { get; set; }

        /// <summary>
        /// Gets the default <see cref="RecipientAuthMethod"/> to encrypt mail to the user.
        /// </summary>
        public RecipientAuthMethod? DefaultAuthMethod { get; set; }

        /// <summary>
        /// Gets the default SharedSecret to encrypt mail to the user.
        /// </summary>
        public PasswordAuth DefaultSharedSecret { get; set; }

        /// <summary>
        /// Gets the default PhoneNumber to encrypt mail to the user.
        /// </summary>
        public PhoneNumber DefaultPhoneNumber { get; set; }

        /// <summary>
        /// Gets a constant and immutable unique ID of the contact.
        /// </summary>
        public string ID { get; set; }

        /// <summary>
        /// Gets the type of relationship with the contact.
        /// </summary>
        public ContactType ContactType { get; set; }

        /// <summary>
        /// Gets the weight of chance of using this address over other possible recipient emails.
        /// </summary>
        public int Weight { get; set; }

        #region Overrides

        /// <summary>
        /// Returns the hash code of the string representation of the object.
        /// </summary>
        /// <returns>The hash code.</returns>
        public override int GetHashCode()
        {
            // The hash follows the serialized form, so any change to a property changes the hash;
            // a Contact used as a dictionary key or set member must not be mutated while stored.
            return this.ToString().GetHashCode();
        }

        /// <summary>
        /// Serializes the object.
        /// </summary>
        /// <returns>The serialized object string.</returns>
        public override string ToString()
        {
            // Equality and hashing both rest on this string, so the serializer settings passed
            // here decide which properties count toward equality.
            return StringFormatters.SerializeDataContract(this, false, false);
        }

        /// <summary>
        /// Determines whether the specified object is equal to the current object.
        /// </summary>
        /// <param name="obj">The object to compare with the current object. </param>
        /// <returns>True if the objects are asserted equal, false otherwise.</returns>
        public override bool Equals(object obj)
        {
            // A null argument is unequal rather than throwing, since ToString cannot be called on
            // it.
            if (obj == null)
                return false;

            // Any object whose ToString yields the same text compares equal, even if it is not a
            // Contact.
            return string.Equals(this.ToString(), obj.ToString());
        }

        #endregion
    }
}
