/*
 * Implements the JDBC driver contract on top of Microsoft.Data.SqlClient. Connect and
 * GetPropertyInfo first merge the URL with the extra properties into one connection string and
 * parse it through ConnectionStringUtils.Validate; a parse failure is rethrown. For each Connect,
 * a new child Autofac scope is opened and a factory is resolved from it to build the connection.
 * Each such scope is tied to one driver-wide lifetime, so Close disposes every scope created so
 * far.
 */
using Autofac;
using Microsoft.Data.SqlClient;
using SqlServerDriver.Backend.Factories.Interfaces;
using SqlServerDriver.Backend.Jdbc.Driver.Properties.Provider;
using SqlServerDriver.Backend.Jdbc.Driver.Utils;
using JetBrains.Lifetimes;
using JdbcDriver.Backend.Contracts.Exceptions;
using JdbcDriver.Backend.Contracts.Interfaces;

namespace SqlServerDriver.Backend.Jdbc.Driver;

/// <summary>
/// Sql Server driver. Aggregates dependencies and closes lifetime of connection that were created from this driver
/// </summary>
internal class SqlServerDriver : IJdbcDriver
{
    private readonly IDriverPropertyProvider _driverPropertyProvider;
    /// <summary>
    /// Single lifetime shared by every connection this driver creates; child scopes register their
    /// disposal on its termination.
    /// </summary>
    private readonly LifetimeDefinition _lifetimeDefinition;
    private readonly ILifetimeScope _rootScope;

    public SqlServerDriver(
        IDriverPropertyProvider driverPropertyProvider,
        ILifetimeScope rootScope)
    {
        _driverPropertyProvider = driverPropertyProvider;
        _lifetimeDefinition = new LifetimeDefinition();
        _rootScope = rootScope;
    }

    public IJdbcConnection Connect(string url, IReadOnlyDictionary<string, string> properties)
    {
        var (exception, builder) = ConnectionStringUtils.Validate(ConnectionStringUtils.Merge(url, properties));
        if (exception != null)
        {
            throw exception.AsExpected();
        }

        var factory = GetScopedFactory();
        // builder is non-null here because Validate returns a builder whenever it returns no
        // exception.
        return factory.CreateConnection(_lifetimeDefinition.Lifetime, builder!.ConnectionString);
    }

    public bool AcceptsUrl(string url)
    {
        // Only the URL is parsed here, without merging in any properties.
        var (exception, _) = ConnectionStringUtils.Validate(url);
        return exception == null;
    }

    public IEnumerable<(IDriverProperty property, string value)> GetPropertyInfo(string url,
        IReadOnlyDictionary<string, string> properties)
    {
        var (exception, builder) = ConnectionStringUtils.Validate(ConnectionStringUtils.Merge(url, properties));
        if (exception != null)
        {
            throw exception.AsExpected();
        }

        List<(IDriverProperty property, string value)> availableProperties = new();
        foreach (IDriverProperty property in _driverPropertyProvider.GetAll())
        {
            // Password is reported by its default value, so the value actually supplied is never
            // returned. Other names are read through the builder indexer, which throws
            // ArgumentException for any keyword SqlClient does not recognise.
            string valueAsString = property.Name == "Password"
                ? property.DefaultValue
                : builder![property.Name].ToString()!;

            availableProperties.Add((property, valueAsString));
        }

        return availableProperties;
    }

    /// <summary>
    /// Terminating runs the registered OnTermination callbacks, which dispose every scope opened by
    /// Connect.
    /// </summary>
    public void Close() => _lifetimeDefinition.Terminate();

    private IJdbcEntitiesFactory GetScopedFactory()
    {
        var scopedRootChild = _rootScope.BeginLifetimeScope();
        // The scope is not released per connection; it stays alive until the driver is closed.
        _lifetimeDefinition.Lifetime.OnTermination(() => scopedRootChild.Dispose());
        return scopedRootChild.Resolve<IJdbcEntitiesFactory>();
    }
}
