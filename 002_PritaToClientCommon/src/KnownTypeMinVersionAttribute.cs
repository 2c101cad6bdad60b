using System;

namespace PritaTo.Client.Common
{
    /// <summary>
    /// Names a known type of a data contract together with the first version that knows it.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = false)]
    public sealed class KnownTypeMinVersionAttribute : Attribute
    {
        private DataContracts.Version _minVersion;
        private Type _type;

        public KnownTypeMinVersionAttribute(string minVersion, Type type)
        {
            _minVersion = DataContracts.Version.Parse(minVersion);
            _type = type;
        }

        public DataContracts.Version MinVersion
        {
            get { return _minVersion; }
        }

        public Type Type
        {
            get { return _type; }
        }
    }
}
