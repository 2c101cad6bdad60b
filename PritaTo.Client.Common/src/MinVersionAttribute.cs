using PritaTo.Client.Common.DataContracts;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace PritaTo.Client.Common
{
    /// <summary>
    /// An attribute, to be applied to fields or properties of data contracts and enum members, which dictates
    /// the first version that a given member is known by.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = false, Inherited = false)]

    public sealed class MinVersionAttribute : Attribute
    {
        /// <summary>
        /// Keyed by a prefix plus enum type name and member name, so same-named enums in different
        /// namespaces share an entry.
        /// </summary>
        private static Dictionary<string, MinVersionAttribute> _cache = new Dictionary<string, MinVersionAttribute>();

        private DataContracts.Version _minVersion;

        /// <summary>
        /// Return the minimum version string as a Version class.
        /// </summary>
        public DataContracts.Version MinVersion
        {
            get { return _minVersion; }
        }

        /// <summary>
        /// Return the MinVersion attribute applied to the enum member with the given value, caching found attributes.
        /// </summary>
        public static MinVersionAttribute GetMinVersionAttr(Type enumType, object value)
        {
            // The lock guards the shared dictionary across threads.
            lock (_cache)
            {
                string name = Enum.GetName(enumType, value);
                if (name == null)
                {
                    return null;
                }
                string cacheKey = "GMVAEnum" + enumType.Name + name;
                MinVersionAttribute ret = null;
                _cache.TryGetValue(cacheKey, out ret);
                // Only found attributes are cached, so members without one are looked up again
                // each call.
                if (ret == null)
                {
                    // A value with no named member gives a null name and has already returned
                    // null above.
                    ret = (MinVersionAttribute)enumType.GetMembers().Where(m => m.Name == name).FirstOrDefault().GetCustomAttributes(typeof(MinVersionAttribute), true).FirstOrDefault();
                    if (ret != null)
                    {
                        _cache[cacheKey] = ret;
                    }
                }

                return ret;
            }
        }

        /// <summary>
        /// Return the actual instance of the MinVersion attribute applied to a dataMember.
        /// </summary>
        public static MinVersionAttribute GetMinVersionAttr(PropertyInfo dataMember)
        {
            return (MinVersionAttribute)dataMember.GetCustomAttributes(typeof(MinVersionAttribute), true).FirstOrDefault();
        }

        /// <summary>
        /// MinVersion constructor
        /// </summary>
        /// <param name="minVersion">Member variable supported in this version or higher.</param>
        public MinVersionAttribute(string minVersion)
        {
            // Parsed once when the attribute is built, so a bad version string fails at attribute
            // retrieval.
            _minVersion = DataContracts.Version.Parse(minVersion);
        }

    }
}
