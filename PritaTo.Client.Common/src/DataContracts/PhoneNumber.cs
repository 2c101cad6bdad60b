namespace PritaTo.Client.Common.DataContracts
{
    /// <summary>
    /// Describes a phone number and parts of which it can be made up.
    /// </summary>
    public class PhoneNumber
    {
        /// <summary>
        /// Gets or sets the globally unique ID of the phone number.
        /// </summary>
        /// <returns>The internal ID of the phonenumber in the database</returns>
        public int? PhoneID { get; set; }

        /// <summary>
        /// Gets the international country code portition of the phone number.
        /// </summary>
        public string CountryCode { get; set; }

        /// <summary>
        /// Gets the phone number portion not including the country code or extension.
        /// </summary>
        public string Number { get; set; }

        /// <summary>
        /// Gets the extension portion of the phone number.
        /// </summary>
        public string Extension { get; set; }

        /// <summary>
        /// Gets a value indicating whether the phone number is the primary number of an object.
        /// </summary>
        public bool Primary { get; set; }

        /// <summary>
        /// Gets a value indicating whether the phone number has been confirmed as usable.
        /// </summary>
        public bool Verified { get; set; }

        /// <summary>
        /// ToString Method.
        /// </summary>
        /// <returns>A string representation of the phone number.</returns>
        public override string ToString()
        {
            // The result is country code, then number, then extension, each added only when
            // non-empty.
            string returnValue;
            // Country code "1" is written without a plus; others get one. Code "44", number "20
            // 7946", extension "12" gives "+44 20 7946 x12".
            if (!string.IsNullOrEmpty(this.CountryCode))
                returnValue = this.CountryCode != "1" ? "+" + this.CountryCode : this.CountryCode;
            else
                returnValue = string.Empty;

            // With no country code the text begins with a space, e.g. " 5551234".
            if (!string.IsNullOrEmpty(this.Number))
                returnValue += " " + this.Number;

            if (!string.IsNullOrEmpty(this.Extension))
                returnValue += " x" + this.Extension;

            return returnValue;
        }

        #region Object Overrides

        /// <summary>
        /// Returns the hash code of the string representation of the object.
        /// </summary>
        /// <returns>The computed hash code.</returns>
        public override int GetHashCode()
        {
            // The hash follows the formatted text, so PhoneID, Primary and Verified do not affect
            // it.
            return this.ToString().GetHashCode();
        }

        #endregion
    }
}
