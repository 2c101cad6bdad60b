/*
 * Keeps a property's settings (default, allowed options, minimum and maximum) as untyped objects
 * on an abstract base, with generic subclasses giving typed access to the same storage. The base
 * members hold the data, and the typed properties only cast or assign through to them, so both
 * views always agree. The KnownType attributes list the closed generic forms so data contract
 * serialization can accept them where the base type is declared.
 */
namespace PritaTo.Client.Common.DataContracts
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Runtime.Serialization;
    using PritaTo.Client.Common.Enums;

    /// <summary>
    /// Provides a storage class for a valid range or set of options of acceptable values.
    /// </summary>
    [KnownType(typeof(PropertyDefinition<string>))]
    [KnownType(typeof(PropertyDefinition<int>))]
    [KnownType(typeof(PropertyDefinition<int?>))]
    [KnownType(typeof(PropertyDefinition<long>))]
    [KnownType(typeof(PropertyDefinition<long?>))]
    [KnownType(typeof(PropertyDefinition<bool>))]
    [KnownType(typeof(PropertyDefinition<bool?>))]
    [KnownType(typeof(PropertyDefinition<TimeSpan>))]
    [KnownType(typeof(PropertyDefinition<TimeSpan?>))]
    [KnownType(typeof(PropertyDefinition<DateTime>))]
    [KnownType(typeof(PropertyDefinition<DateTime?>))]
    [KnownType(typeof(PropertyDefinition<NotificationTemplate>))]
    [KnownType(typeof(PropertyDefinition<RecipientAuthMethod>))]
    [KnownType(typeof(PropertyDefinition<AvailabilityStatus>))]
    [KnownType(typeof(PropertyDefinition<PasswordPolicy>))]
    [KnownType(typeof(PropertyDefinition<PhoneNumberPolicy>))]
    [KnownType(typeof(PropertyDefinition<NotificationTemplate>))]
    [KnownType(typeof(PropertyDefinition<TemplateSegment>))]
    [KnownTypeMinVersion("3.3.0.0", typeof(PropertyDefinition<byte[]>))]
    [KnownType(typeof(PropertyDefinition<byte[]>))]
    [KnownTypeMinVersion("3.3.0.0", typeof(PropertyDefinition<decimal>))]
    [KnownType(typeof(PropertyDefinition<decimal>))]
    public abstract class PropertyDefinitionBase
    {
        public string Name { get; set; }
        public bool? Adjustable { get; set; }
        public bool? Visible { get; set; }
        public bool? Customizable { get; set; }
        public bool? IgnoreRange { get; set; }

        public virtual bool Override { get; set; }

        /// <summary>
        /// Gets the actual typed data.
        /// </summary>
        public object DefaultValueBase { get; set; }

        /// <summary>
        /// Gets the actual typed data.
        /// </summary>
        public IList OptionsBase { get; set; }

        /// <summary>
        /// Gets the actual typed data.
        /// </summary>
        public object MinValueBase { get; set; }

        /// <summary>
        /// Gets the actual typed data.
        /// </summary>
        public object MaxValueBase { get; set; }
    }

    /// <summary>
    /// Stores nothing of its own: each typed property reads or writes the matching untyped member
    /// on the base, so a value set on either view is visible on the other.
    /// </summary>
    public class PropertyDefinition<T> : PropertyDefinitionBase
    {
        public PropertyDefinition()
        {
        }

        /// <summary>
        /// Returns default(T) when nothing is stored, so an unset PropertyDefinition&lt;int&gt;
        /// reads as 0, the same as an explicit 0. A stored value of another type, such as a boxed
        /// long in a PropertyDefinition&lt;int&gt;, makes the cast throw InvalidCastException.
        /// </summary>
        public T DefaultValue { get { return this.DefaultValueBase == null ? default(T) : (T)this.DefaultValueBase; } set { this.DefaultValueBase = value; } }
        /// <summary>
        /// The same list reference is stored and returned, so later changes to it show through both
        /// views; a null list reads as null, while an IList that is not a List&lt;T&gt; throws on
        /// the cast.
        /// </summary>
        public List<T> Options { get { return (List<T>)this.OptionsBase; } set { this.OptionsBase = value; } }
        /// <summary>
        /// Like DefaultValue, an unset bound reads as default(T), for example zero for a numeric T,
        /// and a mismatched stored type throws on the cast.
        /// </summary>
        public T MinValue { get { return this.MinValueBase == null ? default(T) : (T)this.MinValueBase; } set { this.MinValueBase = value; } }
        public T MaxValue { get { return this.MaxValueBase == null ? default(T) : (T)this.MaxValueBase; } set { this.MaxValueBase = value; } }
    }
}
