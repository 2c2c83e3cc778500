/*
 * Translates between JDBC result-set settings and SQL Server cursor settings, and turns pending
 * column updates into SQL parameters. GetCursorParams maps a JDBC type and concurrency pair to a
 * cursor type and concurrency flags. ToResultSetType and ToResultSetConcurrency map cursor
 * settings back to JDBC terms. ToSqlParameters names each parameter after its column so values can
 * be bound by name.
 */
using System;
using System.Collections.Generic;
using System.Data;
using JdbcDriver.Backend.Contracts.Enums;
using JdbcDriver.Backend.Contracts.Models;
using Microsoft.Data.SqlClient;
using SqlServerDriver.Backend.Enums;
using SqlServerDriver.Backend.Jdbc.ResultSets.Row.Metadata;
using JdbcRequestTranslator = JdbcDriver.Backend.Contracts.Translators.RdRequestTranslator;

namespace SqlServerDriver.Backend.Sql.Cursors.Utils;

internal static class CursorUtils
{
    /// <summary>
    /// Every supported pair includes AllowDirect; only updatable pairs add Optimistic, and
    /// ScrollSensitive updatable also adds UpdateInPlace. Example: ForwardOnly with ReadOnly gives
    /// FastForwardOnly with Readonly|AllowDirect, which the two reverse mappings turn back into
    /// ForwardOnly and ReadOnly.
    /// </summary>
    public static (CursorType cursorType, CursorConcurrency concurrency) GetCursorParams(
        JdbcResultSetType resultSetType,
        JdbcResultSetConcurrency concurrency)
    {
        switch (resultSetType)
        {
            case JdbcResultSetType.ForwardOnly when concurrency == JdbcResultSetConcurrency.ReadOnly:
            {
                var cursorConcurrency = CursorConcurrency.Readonly | CursorConcurrency.AllowDirect;
                return (CursorType.FastForwardOnly, cursorConcurrency);
            }

            case JdbcResultSetType.ForwardOnly when concurrency == JdbcResultSetConcurrency.Updatable:
            {
                var cursorConcurrency = CursorConcurrency.Optimistic | CursorConcurrency.AllowDirect;
                return (CursorType.ForwardOnly, cursorConcurrency);
            }

            case JdbcResultSetType.ScrollInsensitive when concurrency == JdbcResultSetConcurrency.ReadOnly:
            {
                var cursorConcurrency = CursorConcurrency.Readonly | CursorConcurrency.AllowDirect;
                return (CursorType.Static, cursorConcurrency);
            }

            // Updatable insensitive scrolling has no mapping and is rejected rather than
            // downgraded.
            case JdbcResultSetType.ScrollInsensitive when concurrency == JdbcResultSetConcurrency.Updatable:
                throw new NotSupportedException();

            case JdbcResultSetType.ScrollSensitive when concurrency == JdbcResultSetConcurrency.ReadOnly:
            {
                var cursorConcurrency = CursorConcurrency.Readonly | CursorConcurrency.AllowDirect;
                return (CursorType.KeySetDriven, cursorConcurrency);
            }

            case JdbcResultSetType.ScrollSensitive when concurrency == JdbcResultSetConcurrency.Updatable:
            {
                var cursorConcurrency = CursorConcurrency.Optimistic
                                        | CursorConcurrency.AllowDirect
                                        | CursorConcurrency.UpdateInPlace;
                return (CursorType.KeySetDriven, cursorConcurrency);
            }

            // Reached for unknown result-set types and also for any concurrency other than
            // ReadOnly or Updatable, although the exception names resultSetType.
            default:
                throw new ArgumentOutOfRangeException(nameof(resultSetType), resultSetType, null);
        }
    }

    /// <summary>
    /// The update-capable flags are tested before Readonly, so a value carrying both maps to
    /// Updatable; a value with none of the four tested flags throws.
    /// </summary>
    public static JdbcResultSetConcurrency ToResultSetConcurrency(this CursorConcurrency concurrency)
    {
        return concurrency switch
        {
            _ when concurrency.HasFlag(CursorConcurrency.Optimistic) => JdbcResultSetConcurrency.Updatable,
            _ when concurrency.HasFlag(CursorConcurrency.OptimisticValues) => JdbcResultSetConcurrency.Updatable,
            _ when concurrency.HasFlag(CursorConcurrency.ScrollLocks) => JdbcResultSetConcurrency.Updatable,
            _ when concurrency.HasFlag(CursorConcurrency.Readonly) => JdbcResultSetConcurrency.ReadOnly,
            _ => throw new ArgumentOutOfRangeException(nameof(concurrency), concurrency, null),
        };
    }

    /// <summary>
    /// Several cursor types collapse onto one JDBC type: KeySetDriven and Dynamic both become
    /// ScrollSensitive, and both forward-only variants become ForwardOnly, so the mapping cannot be
    /// reversed exactly.
    /// </summary>
    public static JdbcResultSetType ToResultSetType(this CursorType cursorType)
    {
        return cursorType switch
        {
            CursorType.KeySetDriven => JdbcResultSetType.ScrollSensitive,
            CursorType.Dynamic => JdbcResultSetType.ScrollSensitive,
            CursorType.ForwardOnly => JdbcResultSetType.ForwardOnly,
            CursorType.FastForwardOnly => JdbcResultSetType.ForwardOnly,
            CursorType.Static => JdbcResultSetType.ScrollInsensitive,
            _ => throw new ArgumentOutOfRangeException(nameof(cursorType), cursorType, null),
        };
    }

    /// <summary>
    /// Builds one input parameter per column, in the order given; an empty sequence gives an empty
    /// array. The type is the value's SqlType cast straight to SqlDbType, and a null translated
    /// value becomes DBNull.Value. The name is '@' plus the column name looked up by PositionInRow,
    /// so a column listed twice yields two parameters with the same name.
    /// </summary>
    public static SqlParameter[] ToSqlParameters(
        this IEnumerable<RdSetResultSetColumn> columnsToUpdate,
        ResultSetRowMetadata metadata)
    {
        var sqlParameters = new List<SqlParameter>();
        foreach (var columnValue in columnsToUpdate)
        {
            var columnMetadata = metadata[columnValue.PositionInRow];

            var param = new SqlParameter
            {
                SqlDbType = (SqlDbType)columnValue.Value.SqlType,
                Direction = System.Data.ParameterDirection.Input,
                Value = JdbcRequestTranslator.ToValue(columnValue.Value) ?? DBNull.Value,
                ParameterName = '@' + columnMetadata.ColumnName
            };
            sqlParameters.Add(param);
        }

        return sqlParameters.ToArray();
    }
}
