using System;
using System.Dynamic;
using System.Reflection;
using System.Linq;

namespace PritaTo.Client.Common
{
    /// <summary>
    /// A convenience class wrapping static members of a class.
    /// </summary>
    public class StaticMembersDynamicWrapper: DynamicObject
    {
        Type _type;

        /// <summary>Instantiates a StaticMembersDynamicWrapper for a given type.</summary>
        /// <param name="type">The type whos members to wrap.</param>
        public StaticMembersDynamicWrapper(Type type)
        {
            _type = type;
        }

        /// <summary>Attempts to get a wrapped static member value.</summary>
        /// <param name="binder">Name of the wrapped type member to get.</param>
        /// <param name="result">On success, contains the wrapped member's value.</param>
        /// <inheritdoc/>
        public override bool TryGetMember(GetMemberBinder binder, out object result)
        {
            // Only public static properties, inherited ones included; instance members are not
            // visible through this wrapper.
            var property = _type.GetProperty(binder.Name, BindingFlags.Static | BindingFlags.Public | BindingFlags.FlattenHierarchy);
            if (property == null)
            {
                result = null;
                return false;
            }

            result = property.GetValue(null, null);

            return true;
        }

        /// <summary>Attempts to call a wrapped static method.</summary>
        /// <param name="binder">Name of the wrapped type method to call.</param>
        /// <param name="args">Method arguments.</param>
        /// <param name="result">On success, contains the result of the method.</param>
        /// <inheritdoc/>
        public override bool TryInvokeMember(InvokeMemberBinder binder, object[] args, out object result)
        {
            // Overload choice uses each argument's runtime type, so a null argument throws here,
            // and a base-typed parameter does not match a derived argument.
            Type[] types = args.Select(arg => arg.GetType()).ToArray();

            // Returns false when no exact match exists, which the dynamic binder reports as a
            // missing member.
            var method = _type.GetMethod(binder.Name, BindingFlags.Static | BindingFlags.Public | BindingFlags.FlattenHierarchy, null, types, null);
            if (method == null)
            {
                result = null;
                return false;
            }

            result = method.Invoke(null, args);
            return true;
        }
    }
}
