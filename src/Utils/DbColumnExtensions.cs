/*
 * Maps a result-set column's type name to a SqlDbType through a table built once from the enum's
 * names, each stored lowercased.
 */
using System.Data;
using System.Data.Common;

namespace SqlServerDriver.Backend.Utils;

internal static class DbColumnExtensions
{
    private static readonly Dictionary<string, SqlDbType> NameToTypeMap;

    static DbColumnExtensions()
    {
        NameToTypeMap = new Dictionary<string, SqlDbType>();
        var names = Enum.GetNames(typeof(SqlDbType));

        foreach (var name in names)
        {
            Enum.TryParse(name, out SqlDbType dbType);
            NameToTypeMap.Add(name.ToLowerInvariant(), dbType);
        }
    }

    public static SqlDbType GetSqlDbType(this DbColumn metadata)
    {
        // The lookup is exact against lowercase keys, so "nvarchar" yields NVarChar; a name not in
        // the table gives Udt when the column has a UDT assembly name, otherwise Variant.
        if (NameToTypeMap.ContainsKey(metadata.DataTypeName))
        {
            return NameToTypeMap[metadata.DataTypeName];
        }

        return string.IsNullOrEmpty(metadata.UdtAssemblyQualifiedName) ? SqlDbType.Variant : SqlDbType.Udt;
    }
}
