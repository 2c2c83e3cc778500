/*
 * Indexes driver properties by name and by every synonym, lowercased, so lookups ignore letter
 * case. Every key for a property maps to the same object, so any accepted spelling returns that
 * one descriptor.
 */
using System;
using System.Collections.Generic;
using JdbcDriver.Backend.Contracts.Interfaces;
using System.Linq;

namespace SqlServerDriver.Backend.Jdbc.Driver.Properties.Provider;

internal class DriverPropertyProvider : IDriverPropertyProvider
{
    private readonly Dictionary<string, IDriverProperty> _propertiesMap;

    public DriverPropertyProvider(IEnumerable<IDriverProperty> properties)
    {
        _propertiesMap = new Dictionary<string, IDriverProperty>();

        foreach (var property in properties)
        {
            // Dictionary.Add throws if two properties share a lowercased name or synonym, so
            // duplicates fail when the provider is built.
            _propertiesMap.Add(property.Name.ToLowerInvariant(), property);
            foreach (var synonym in property.Synonyms)
                _propertiesMap.Add(synonym.ToLowerInvariant(), property);
        }
    }

    public IDriverProperty GetByName(string name)
    {
        // An unknown name returns null instead of throwing. For example, "PWD" and "pwd" both find
        // the property that lists that synonym.
        if (_propertiesMap.TryGetValue(name.ToLowerInvariant(), out var property)) return property;
        return null;
    }

    public IEnumerable<IDriverProperty> GetAll()
    {
        // Distinct reduces the synonym entries back to one entry per property, comparing them with
        // default equality.
        return _propertiesMap.Values.Distinct();
    }
}
