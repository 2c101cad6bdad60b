namespace PritaTo.Client.Common.DataContracts
{
    using System;

    /// <summary>
    /// A four-part version number as sent to and from the service ({"Major":4,"Minor":1,"Build":0,"Revision":0}).
    /// </summary>
    public class Version : IComparable<Version>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Version"/> class as 0.0.0.0.
        /// </summary>
        public Version()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Version"/> class.
        /// </summary>
        public Version(int major, int minor, int build, int revision)
        {
            this.Major = major;
            this.Minor = minor;
            this.Build = build;
            this.Revision = revision;
        }

        public int Major { get; set; }

        public int Minor { get; set; }

        public int Build { get; set; }

        public int Revision { get; set; }

        /// <summary>
        /// Parses "a.b[.c[.d]]"; missing parts are 0.
        /// </summary>
        public static Version Parse(string version)
        {
            System.Version v = System.Version.Parse(version);
            return new Version(v.Major, v.Minor, Math.Max(v.Build, 0), Math.Max(v.Revision, 0));
        }

        /// <summary>
        /// Compares part by part; any version is greater than null.
        /// </summary>
        public int CompareTo(Version other)
        {
            if (other == null)
                return 1;
            if (this.Major != other.Major)
                return this.Major.CompareTo(other.Major);
            if (this.Minor != other.Minor)
                return this.Minor.CompareTo(other.Minor);
            if (this.Build != other.Build)
                return this.Build.CompareTo(other.Build);
            return this.Revision.CompareTo(other.Revision);
        }

        public override string ToString()
        {
            return this.Major + "." + this.Minor + "." + this.Build + "." + this.Revision;
        }
    }
}
