/*
 * Builds JDBC-style metadata for one result-set column from an ADO.NET DbColumn. The type name is
 * worked out first, with UDT names trimmed to their last part, and is then mapped to a
 * SqlServerType. That type supplies precision, scale, display size, signedness, searchability and
 * the numeric SQL type. The remaining flags copy the DbColumn's nullable booleans, and a missing
 * value is read as false. Value filters added through AddFilter are kept in insertion order and
 * exposed through Filters.
 */
using System.Data;
using System.Data.Common;
using SqlServerDriver.Backend.Jdbc.ResultSets.Row.Columns.Filters;
using SqlServerDriver.Backend.Sql.Types;
using SqlServerDriver.Backend.Utils;
using IJdbcColumnMetadata = JdbcDriver.Backend.Contracts.Interfaces.IJdbcResultSetColumnMetadata;

namespace SqlServerDriver.Backend.Jdbc.ResultSets.Row.Columns;

internal class SqlServerResultSetColumnMetadata : IJdbcColumnMetadata
{
    private readonly List<IColumnValueFilter> _filters = new();
    private readonly SqlServerType _sqlServerType;

    public SqlServerResultSetColumnMetadata(int positionInRow, DbColumn metadata)
    {
        PositionInRow = positionInRow;
        TypeName = GetTypeName(metadata);
        // Must follow the TypeName assignment, because the type lookup uses it and precision,
        // scale and display size all depend on the type it returns.
        _sqlServerType = SqlServerTypes.Of(TypeName);
        Precision = _sqlServerType.GetPrecision(metadata);
        Scale = _sqlServerType.GetScale(metadata);
        // A display size the type cannot supply becomes 0.
        DisplaySize = _sqlServerType.GetDisplaySize(metadata) ?? default(int);

        DatabaseName = metadata.BaseCatalogName;
        OwnerName = metadata.BaseSchemaName;
        TableName = metadata.BaseTableName;
        ColumnName = metadata.ColumnName;
        // The label starts equal to the column name but is settable; GetColumnIndex matches a
        // column by either one.
        ColumnLabel = ColumnName;
        IsNullable = metadata.AllowDBNull ?? default(bool);
        IsReadonly = metadata.IsReadOnly ?? default(bool);
        IsAutoIncrement = metadata.IsAutoIncrement ?? default(bool);
        // Always reported as case-insensitive, whatever the column's collation.
        IsCaseSensitive = false;
        // Both updatable flags are the negation of IsReadOnly, so a column whose read-only status
        // is unknown is reported as updatable.
        IsUpdatable = !(metadata.IsReadOnly ?? default(bool));
        IsDefinitelyUpdatable = !(metadata.IsReadOnly ?? default(bool));
    }

    /// <summary>
    /// Index among all DbColumns of the reader, including hidden ones, so it can differ from the
    /// column's index in the row metadata list.
    /// </summary>
    public int PositionInRow { get; }

    /// <summary>
    /// Adds filter for value of this column. It happens because of discrepancies between Microsoft and Java Jdbc specs
    /// </summary>
    /// <param name="filter">Replacement</param>
    public void AddFilter(IColumnValueFilter filter) => _filters.Add(filter);

    public string DatabaseName { get; }

    public string OwnerName { get; }

    public string TableName { get; }

    public string ColumnName { get; }

    public string ColumnLabel { get; set; }

    public int? Precision { get; }

    public int? Scale { get; }

    public int DisplaySize { get; }

    public bool IsNullable { get; }

    public bool IsReadonly { get; }

    public bool IsAutoIncrement { get; }

    public bool IsCurrency => (SqlDbType)_sqlServerType is SqlDbType.Money or SqlDbType.SmallMoney;

    public bool IsCaseSensitive { get; }

    /// <summary>
    /// The numeric value of the mapped type's DbType.
    /// </summary>
    public int SqlType => (int)_sqlServerType.DbType;

    public string TypeName { get; }

    public bool IsUpdatable { get; }

    public bool IsDefinitelyUpdatable { get; }

    public bool IsSearchable => _sqlServerType.IsSearchable;

    public bool IsSigned => _sqlServerType.IsSigned;

    public IReadOnlyCollection<IColumnValueFilter> Filters => _filters;

    private static string GetTypeName(DbColumn metadata)
    {
        /*
         * SqlDataReader GetDataTypeName returns a qualified name for user-defined types
         * JDBC TypeName works different and returns only the type name, e.g. geometry
         */
        string typeName = metadata.DataTypeName;
        if (metadata.GetSqlDbType() != SqlDbType.Udt)
        {
            return typeName;
        }

        // This finds the second dot, not the last one. For "db.schema.geometry" the first dot is
        // at 2, the next from index 3 is at 9, and the substring from 10 is "geometry". With fewer
        // than two dots the result is -1, so the whole name is kept.
        int lastDot = metadata.DataTypeName.IndexOf('.', metadata.DataTypeName.IndexOf('.') + 1);
        return typeName.Substring(lastDot + 1);
    }
}
