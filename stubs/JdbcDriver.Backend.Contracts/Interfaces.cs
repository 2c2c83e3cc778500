// Stand-in for the contracts library JdbcDriver.Backend.Contracts, which can't be had here: only the types and members the project uses.
using JdbcDriver.Backend.Contracts.Enums;
using JdbcDriver.Backend.Contracts.Models;
using JetBrains.Collections.Viewable;

namespace JdbcDriver.Backend.Contracts.Interfaces;

public interface IJdbcDriver
{
    IJdbcConnection Connect(string url, IReadOnlyDictionary<string, string> properties);
    bool AcceptsUrl(string url);
    IEnumerable<(IDriverProperty property, string value)> GetPropertyInfo(string url, IReadOnlyDictionary<string, string> properties);
    void Close();
}

public interface IDriverProperty
{
    string Name { get; }
    string DefaultValue { get; }
    IEnumerable<string> Choices { get; }
    IEnumerable<string> Synonyms { get; }
    bool Required { get; }
    string Description { get; }
}

public interface IJdbcConnection
{
    IJdbcDatabaseMetadata Metadata { get; }
    string Catalog { get; }
    JdbcTransactionIsolation IsolationLevel { get; }
    JdbcResultSetHoldability Holdability { get; }
    RdConnectionState State { get; }
    bool IsAutoCommitMode { get; }
    void ChangeAutoCommitMode(bool autoCommit);
    void ChangeTransactionIsolationLevel(JdbcTransactionIsolation isolation);
    void ChangeCatalog(string catalog);
    void ChangeResultSetHoldability(JdbcResultSetHoldability holdability);
    void RollbackTransaction();
    void RollbackTransaction(string savepointName);
    void CommitTransaction();
    void SetSavepoint(string name);
    string GetSchema();

    IJdbcBasicStatement CreateStatement(JdbcResultSetType resultSetType, JdbcResultSetConcurrency concurrency,
        JdbcResultSetHoldability holdability, int maxFieldSize, int maxRows, int fetchSize,
        FetchDirection fetchDirection, int queryTimeout);

    IJdbcPreparedStatement CreatePreparedStatement(RdParsedStatement rdParsedStatement,
        JdbcResultSetType resultSetType, JdbcResultSetConcurrency concurrency, JdbcResultSetHoldability holdability,
        int maxFieldSize, int maxRows, int fetchSize, FetchDirection fetchDirection, int queryTimeout);

    IJdbcCallableStatement CreateCallableStatement(RdParsedStatement rdParsedStatement,
        JdbcResultSetType resultSetType, JdbcResultSetConcurrency concurrency, JdbcResultSetHoldability holdability,
        int maxFieldSize, int maxRows, int fetchSize, FetchDirection fetchDirection, int queryTimeout);

    bool IsValid();
    void Close();
}

public interface IJdbcDatabaseMetadata
{
    IJdbcResultSet GetColumnPrivileges(string catalog, string schema, string table, string columnPattern);
    IJdbcResultSet GetTables(string catalog, string schemaPattern, string tablePattern, string[] types);
    IJdbcResultSet GetColumns(string catalog, string schemaPattern, string tablePattern, string columnPattern);
    IJdbcResultSet GetFunctions(string catalog, string schemaPattern, string functionNamePattern);
    IJdbcResultSet GetClientInfoProperties();
    IJdbcResultSet GetFunctionColumns(string catalog, string schemaPattern, string functionNamePattern, string columnNamePattern);
    IJdbcResultSet GetBestRowIdentifier(string catalog, string schema, string table, int scope, bool nullable);
    IJdbcResultSet GetIndexInfo(string catalog, string schema, string table, bool unique, bool approximate);
    IJdbcResultSet GetPrimaryKeys(string catalog, string schema, string table);
    IJdbcResultSet GetProcedures(string catalog, string schemaNamePattern, string procedureNamePattern);
    IJdbcResultSet GetProcedureColumns(string catalog, string schemaPattern, string procedureNamePattern, string columnNamePattern);
    IJdbcResultSet GetPseudoColumns(string catalog, string schema, string tableNamePattern, string columnNamePattern);
    IJdbcResultSet GetTableTypes();
    IJdbcResultSet GetTablePrivileges(string catalog, string schemaNamePattern, string tableNamePattern);
    IJdbcResultSet GetTypeInfo();
    string? GetUserName();
    IJdbcResultSet GetVersionColumns(string catalog, string schema, string table);
    IJdbcResultSet GetSchemas(string catalog, string schemaNamePattern);
    string GetServerVersion();
    IJdbcResultSet GetUDTs(string catalog, string schemaPattern, string typeNamePattern, int[] types);
    IJdbcResultSet GetAttributes(string catalog, string schemaPattern, string typeNamePattern, string attributeNamePattern);
    IJdbcResultSet GetSuperTables(string catalog, string schemaPattern, string tableNamePattern);
    IJdbcResultSet GetSuperTypes(string catalog, string schemaPattern, string typeNamePattern);
    IJdbcResultSet GetCrossReference(string parentCatalog, string parentSchema, string parentTable, string foreignCatalog, string foreignSchema, string foreignTable);
    IJdbcResultSet GetExportedKeys(string parentCatalog, string parentSchema, string parentTable);
    IJdbcResultSet GetImportedKeys(string foreignCatalog, string foreignSchema, string foreignTable);
    int GetMaxLobSize();
    int GetMaxNLobSize();
    int GetMaxConnections();
    int GetDatabaseMajorVersion();
    int GetDatabaseMinorVersion();
    IJdbcResultSet GetCatalogs();
    string GetUrl();
}

public interface IJdbcBasicStatement
{
    ISource<ServerInformationMessage> InfoMessage { get; }
    JdbcResultSetConcurrency Concurrency { get; }
    JdbcResultSetHoldability Holdability { get; }
    JdbcResultSetType Type { get; }
    ExecutionMode ExecutionMode { get; }
    int FetchSize { get; set; }
    FetchDirection FetchDirection { get; set; }
    int QueryTimeout { get; set; }
    int MaxRows { get; set; }
    int MaxFieldSize { get; set; }
    void Cancel();
    ExecutionResult GetNextResult();
    IJdbcResultSet? GetResultSet();
    int GetUpdateCount();
    void Close();
    void CloseOnCompletion();

    ExecutionResult Execute(string sql);
    IJdbcResultSet ExecuteQuery(string sql);
    int ExecuteUpdate(string sql);
    ExecuteBatchResult ExecuteBatch(string[] statements);
}

public interface IJdbcPreparedStatement
{
    ISource<ServerInformationMessage> InfoMessage { get; }
    JdbcResultSetConcurrency Concurrency { get; }
    JdbcResultSetHoldability Holdability { get; }
    JdbcResultSetType Type { get; }
    ExecutionMode ExecutionMode { get; }
    int FetchSize { get; set; }
    FetchDirection FetchDirection { get; set; }
    int QueryTimeout { get; set; }
    int MaxRows { get; set; }
    int MaxFieldSize { get; set; }
    void Cancel();
    ExecutionResult GetNextResult();
    IJdbcResultSet? GetResultSet();
    int GetUpdateCount();
    void Close();
    void CloseOnCompletion();

    IReadOnlyList<IJdbcStatementParameter> StatementParameters { get; }
    ExecutionResult Execute();
    int ExecuteUpdate();
    IJdbcResultSet ExecuteQuery();
    IReadOnlyCollection<IJdbcStatementParameterMetadata> GetParameterMetadata();
}

public interface IJdbcCallableStatement : IJdbcPreparedStatement
{
    List<RdGetValueResponse?> GetParameterOutValues();
}

public interface IJdbcStatementParameter
{
    void MarkAsOut(int type);
    void SetValue(object? value, int type);
    void ClearPendingValue();
}

public interface IJdbcStatementParameterMetadata
{
    string? Name { get; }
    ParameterMode Direction { get; }
    int SqlType { get; }
    string TypeName { get; }
    int Precision { get; }
    int Scale { get; }
    ParameterNullability IsNullable { get; }
    bool IsSigned { get; }
}

public interface IJdbcResultSet
{
    JdbcResultSetType Type { get; }
    int UnderlyingCursorType { get; }
    JdbcResultSetConcurrency Concurrency { get; }
    JdbcResultSetHoldability Holdability { get; }
    FetchDirection FetchDirection { get; set; }
    int RowsCount { get; }
    int ColumnsCount { get; }
    int FetchSize { get; set; }
    IReadOnlyCollection<IJdbcResultSetColumnMetadata> ColumnsMetadata { get; }
    void Next(IRowsReceiver rowsReceiver, CancellationToken cancellationToken);
    void Previous(IRowsReceiver rowsReceiver, CancellationToken cancellationToken);
    void First(IRowsReceiver rowsReceiver, CancellationToken cancellationToken);
    void Last(IRowsReceiver rowsReceiver, CancellationToken cancellationToken);
    void Relative(IRowsReceiver rowsReceiver, int rows, CancellationToken cancellationToken);
    void Absolute(IRowsReceiver rowsReceiver, int position, CancellationToken cancellationToken);
    void BeforeFirst();
    void AfterLast();
    void Refresh(IRowsReceiver rowsReceiver, CancellationToken cancellationToken);
    void InsertRow(RdInsertRowRequest request);
    void UpdateRow(RdUpdateRowRequest request);
    void DeleteRow(RdDeleteRowRequest request);
    void Close();
}

public interface IJdbcResultSetColumnMetadata
{
    int PositionInRow { get; }
    string DatabaseName { get; }
    string OwnerName { get; }
    string TableName { get; }
    string ColumnName { get; }
    string ColumnLabel { get; }
    int? Precision { get; }
    int? Scale { get; }
    int DisplaySize { get; }
    bool IsNullable { get; }
    bool IsReadonly { get; }
    bool IsAutoIncrement { get; }
    bool IsCurrency { get; }
    bool IsCaseSensitive { get; }
    int SqlType { get; }
    string TypeName { get; }
    bool IsUpdatable { get; }
    bool IsDefinitelyUpdatable { get; }
    bool IsSearchable { get; }
    bool IsSigned { get; }
}

public interface IRowsReceiver
{
    void Add(RdGetResultSetRow row);
    void Done();
}
