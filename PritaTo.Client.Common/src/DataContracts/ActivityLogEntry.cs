namespace PritaTo.Client.Common.DataContracts
{
    using System;
    using PritaTo.Client.Common.Enums;

    /// <summary>
    /// A single entry in the global activity log.
    /// </summary>
    public class ActivityLogEntry
    {
        /// <summary>
        /// Gets or sets the unique ID of the entry in the Activity Log.
        /// </summary>
        public int EntryID { get; set; }

        /// <summary>
        /// Gets or sets the time the event occurred in the Activity Log.
        /// </summary>
        public DateTime DateTime { get; set; }

        /// <summary>
        /// Gets or sets the time elapsed through the execution of the activity.
        /// </summary>
        public double Duration { get; set; }

        /// <summary>
        /// Gets or sets the activity that is enumerated in the database to specify the event that occurred to the message.
        /// </summary>
        public ActivityLogAction Action { get; set; }

        /// <summary>
        /// Gets or sets the result of the activity, successful or failed.
        /// </summary>
        public string Result { get; set; }

        /// <summary>
        /// Gets or sets the unique ID of the message associated with event in the Activity Log.
        /// </summary>
        public string MessageID { get; set; }

        /// <summary>
        /// Gets or sets the unique ID of the user that the activity occurred to.
        /// </summary>
        public int? UserInternalID { get; set; }

        /// <summary>
        /// Gets or sets the user whose event was logged if the UserInternalID property is non-null.
        /// </summary>
        public User User { get; set; }

        /// <summary>
        /// Gets or sets the unique ID of the user who perpetrated the action if it is different than that of <see cref="User"/>.
        /// </summary>
        public int? ActorInternalID { get; set; }

        /// <summary>
        /// Gets or sets the user who perpetrated the action if it is different than that of <see cref="User"/> and the ActorID is non-null.
        /// </summary>
        public User Actor { get; set; }

        /// <summary>
        /// Gets or sets the unique ID of the organization associated with the activity.
        /// </summary>
        public int? OrganizationInternalID { get; set; }

        /// <summary>
        /// Gets or sets the organization associated with the event if the OrganizationID property is non-null.
        /// </summary>
        public Organization Organization { get; set; }

        /// <summary>
        /// Gets or sets the message associated with the activity.
        /// </summary>
        public string Message { get; set; }

        /// <summary>
        /// Gets or sets the IP address of the HTTP client making the request.
        /// </summary>
        public string ApplicationIPAddress { get; set; }

        /// <summary>
        /// Gets or sets the user device's IP address of the designated user.
        /// </summary>
        public string ActorIPAddress { get; set; }

        /// <summary>
        /// Gets or sets the country, state, and city geolocation information mapped to the client IP address.
        /// </summary>
        public string ActorLocation { get; set; }

        /// <summary>
        /// Gets or sets the version of the client application.
        /// </summary>
        public Version ApplicationVersion { get; set; }

        /// <summary>
        /// Gets or sets the name and version of the HTTP client making the request.
        /// </summary>
        public string ApplicationUserAgent { get; set; }

        /// <summary>
        /// Equals Method,
        /// </summary>
        /// <param name="obj">The object used for comparison.</param>
        /// <returns>The value of the comparison.</returns>
        public override bool Equals(object obj)
        {
            // Equality compares the full serialized form of both objects, so two entries with the
            // same EntryID but different data are unequal.
            var thisValue = StringFormatters.SerializeDataContract(this, false, false);
            // When obj is of another type or null, its serialized text differs from this one and
            // the result is false.
            var otherValue = StringFormatters.SerializeDataContract(obj, false, false);
            return thisValue == otherValue;
        }

        /// <summary>
        /// GetHashCode Method
        /// </summary>
        /// <returns>Returns the output hashing function.</returns>
        public override int GetHashCode()
        {
            // Hashing only EntryID stays consistent with Equals: objects that serialize
            // identically share an EntryID and so share a hash.
            return this.EntryID.GetHashCode();
        }
    }
}
