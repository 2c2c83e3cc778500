/*
 * Configures an Autofac container for the SQL Server driver backend by registering driver
 * properties, factories, services, JDBC-style entities and value getters. Load runs five private
 * registration steps in sequence. Each step only adds registrations, and Autofac builds nothing
 * until resolution, so a type may depend on a service registered in a later step. Lifetimes decide
 * sharing: single-instance services are shared by the whole container, lifetime-scoped ones by
 * everything resolved in one scope, and per-dependency ones are built fresh on every resolve.
 * Assembly scanning picks up driver property and value getter implementations without listing
 * them.
 */
using JdbcDriver.Backend.Contracts.Interfaces;
using Autofac;
using JdbcDriver.Backend.Contracts.Exceptions;
using SqlServerDriver.Backend.Converters.Get;
using SqlServerDriver.Backend.Converters.Get.Provider;
using SqlServerDriver.Backend.Exceptions.Utils;
using SqlServerDriver.Backend.Factories;
using SqlServerDriver.Backend.Factories.Interfaces;
using SqlServerDriver.Backend.Jdbc;
using SqlServerDriver.Backend.Jdbc.Driver;
using SqlServerDriver.Backend.Jdbc.Driver.Properties;
using SqlServerDriver.Backend.Jdbc.Driver.Properties.Provider;
using SqlServerDriver.Backend.Jdbc.ResultSets;
using SqlServerDriver.Backend.Jdbc.Statements;
using SqlServerDriver.Backend.Jdbc.Statements.Execution;
using SqlServerDriver.Backend.Jdbc.Statements.Execution.Interfaces;
using SqlServerDriver.Backend.Jdbc.Statements.Parameters.Retrieval;
using SqlServerDriver.Backend.Jdbc.Statements.Parameters.Retrieval.Providers;
using SqlServerDriver.Backend.Jdbc.Statements.Parameters.Retrieval.Providers.Cached;
using SqlServerDriver.Backend.Jdbc.Statements.Parameters.Retrieval.Providers.Cached.Cache;
using SqlServerDriver.Backend.Jdbc.Statements.Queries;
using SqlServerDriver.Backend.Sql.Cursors.NotDeclared;
using SqlServerDriver.Backend.Sql.Cursors.NotDeclared.Cached;
using SqlServerDriver.Backend.Sql.Cursors.NotDeclared.Cached.Cache;
using SqlServerDriver.Backend.Sql.Cursors.Open;
using SqlServerDriver.Backend.Sql.Cursors.Prepared;
using SqlServerDriver.Backend.Sql.SqlReader;

namespace SqlServerDriver.Backend;

public class BackendModule : Module
{
    protected override void Load(ContainerBuilder builder)
    {
        RegisterDriverProperties(builder);
        RegisterFactories(builder);
        RegisterServices(builder);
        RegisterJdbcEntities(builder);
        RegisterValueGetters(builder);
    }

    /// <summary>
    /// Scans the executing assembly for non-interface types assignable to IDriverProperty and
    /// registers each under all of its interfaces as one shared instance, so resolving
    /// IEnumerable&lt;IDriverProperty&gt; yields every match.
    /// </summary>
    private static void RegisterDriverProperties(ContainerBuilder containerBuilder)
    {
        containerBuilder.RegisterAssemblyTypes(System.Reflection.Assembly.GetExecutingAssembly())
            .Where(x => typeof(IDriverProperty).IsAssignableFrom(x) && !x.IsInterface)
            .AsImplementedInterfaces()
            .SingleInstance();
    }

    /// <summary>
    /// Both factories are scoped, so components resolved within one lifetime scope that depend on
    /// them share the same factory instance.
    /// </summary>
    private static void RegisterFactories(ContainerBuilder containerBuilder)
    {
        containerBuilder.RegisterType<JdbcEntitiesFactory>().As<IJdbcEntitiesFactory>().InstancePerLifetimeScope();
        containerBuilder.RegisterType<OpenCursorFactory>().As<IOpenCursorFactory>().InstancePerLifetimeScope();
    }

    private static void RegisterJdbcEntities(ContainerBuilder containerBuilder)
    {
        // Written qualified because inside this namespace a bare SqlServerDriver would resolve to
        // the root namespace rather than the class; the driver is one instance for the whole
        // container.
        containerBuilder.RegisterType<Jdbc.Driver.SqlServerDriver>().As<IJdbcDriver>().SingleInstance();
        // Scoped, so every resolution within one lifetime scope receives the same connection
        // instance.
        containerBuilder.RegisterType<SqlServerConnection>().InstancePerLifetimeScope();
        // Registrations with no lifetime get Autofac's default of a new instance per resolve,
        // exposed only as their concrete type.
        containerBuilder.RegisterType<SqlServerDatabaseMetadata>();
        containerBuilder.RegisterType<SqlServerResultSet>();

        containerBuilder.RegisterType<SqlServerPreparedStatement>();
        containerBuilder.RegisterType<SqlServerCallableStatement>();
        containerBuilder.RegisterType<SqlServerBasicStatement>();
    }

    private static void RegisterValueGetters(ContainerBuilder containerBuilder)
    {
        containerBuilder.RegisterType<ValueGetterProvider>()
            .As<IValueGetterProvider>()
            .SingleInstance();

        // Unlike the driver property scan, abstract types are filtered out here as well; each
        // getter is registered under every interface it implements and shared container-wide.
        containerBuilder.RegisterAssemblyTypes(System.Reflection.Assembly.GetExecutingAssembly())
            .Where(x => typeof(IValueGetter).IsAssignableFrom(x) && 
                        !x.IsInterface && 
                        !x.IsAbstract)
            .AsImplementedInterfaces()
            .SingleInstance();
    }

    private static void RegisterServices(ContainerBuilder builder)
    {
        builder.RegisterType<Factories.StatementExecutionResultReaderFactory>()
            .As<IStatementExecutionResultReaderFactory>()
            .SingleInstance();

        builder.RegisterType<DriverPropertyProvider>()
            .As<IDriverPropertyProvider>()
            .SingleInstance();

        // Each lifetime scope gets its own cache instance, which is not shared with other scopes.
        builder.RegisterType<StatementsHandleCache>()
            .As<IStatementsHandleCache>()
            .InstancePerLifetimeScope();   
        
        builder.RegisterType<PreparedStatementExecutor>()
            .As<IStatementExecutor<PreparedStatementQuery>>()
            .InstancePerLifetimeScope();   
        
        builder.RegisterType<BasicStatementExecutor>()
            .As<IStatementExecutor<StatementQuery>>()
            .InstancePerLifetimeScope();

        builder.RegisterType<ParameterMetadataProvider>()
            .As<IParameterMetadataProvider>()
            .InstancePerLifetimeScope();
        
        // Every resolved IParameterMetadataProvider is wrapped in CachedParameterMetadataProvider,
        // which receives the IParameterMetadataCache from the same context and the undecorated
        // ParameterMetadataProvider as its inner instance, so callers of this interface get the
        // wrapper.
        builder.RegisterDecorator<IParameterMetadataProvider>((context, parameters, provider) => 
            new CachedParameterMetadataProvider(context.Resolve<IParameterMetadataCache>(), provider));

        // Registered after the decorator that needs it; this works because the decorator resolves
        // the cache only when a provider is resolved.
        builder.RegisterType<ParameterMetadataCache>()
            .As<IParameterMetadataCache>()
            .InstancePerLifetimeScope();

        builder.RegisterType<StatementParamsRetriever>()
            .InstancePerLifetimeScope();

        builder.RegisterType<StoredProcedureParamsRetriever>()
            .InstancePerLifetimeScope();

        // Readers and cursors are per-dependency, so each resolve builds a separate object.
        builder.RegisterType<StatementsReader>()
            .AsSelf()
            .InstancePerDependency();
        
        builder.RegisterType<ClientOpenCursor>()
            .AsSelf()
            .InstancePerDependency();

        builder.RegisterType<ServerOpenCursor>()
            .AsSelf()
            .InstancePerDependency();   
        
        builder.RegisterType<ClientNotDeclaredCursor>()
            .AsSelf()
            .InstancePerDependency();
        
        builder.RegisterType<CachedNotDeclaredCursor>()
            .AsSelf()
            .InstancePerDependency();   
        
        builder.RegisterType<ServerNotDeclaredCursor>()
            .AsSelf()
            .InstancePerDependency();
        
        builder.RegisterType<ClientPreparedCursor>()
            .AsSelf()
            .InstancePerDependency();

        builder.RegisterType<ServerPreparedCursor>()
            .AsSelf()
            .InstancePerDependency();   

        builder.RegisterType<SqlServerExceptionConverter>()
            .As<IExceptionConverter>()
            .SingleInstance();
    }
}
