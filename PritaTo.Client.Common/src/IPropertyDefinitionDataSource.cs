/*
 * Loads and saves property definitions for a given property type. RetrieveProperty reports its
 * outcome through its bool, and Save can include the options.
 */
using PritaTo.Client.Common.DataContracts;
using System;

namespace PritaTo.Client.Common
{
    public interface IPropertyDefinitionDataSource
    {
        bool RetrieveProperty(PropertyDefinitionBase targetInstance, Type propType);
        void RetrievePropertyOptions(PropertyDefinitionBase targetInstance, Type propType);
        void Save(PropertyDefinitionBase prop, bool saveOptions, Type propType);
    }
}
