using Microsoft.Data.SqlClient;
using System.Data.Common;
using System.Text;

namespace SqlServerDriver.Backend.Jdbc.Driver.Utils;

internal static class ConnectionStringUtils
{
    public static string Merge(string url, IReadOnlyDictionary<string, string>? properties)
    {
        StringBuilder sb = new(url);
        // A separator is added only when url is non-empty and does not already end in one. For
        // example "Server=a" becomes "Server=a;".
        if (sb.Length > 0 && sb[^1] != ';')
        {
            sb.Append(';');
        }

        if (properties != null)
        {
            foreach ((string key, string? value) in properties)
            {
                // AppendKeyValuePair quotes values as needed. For example {User Id: u} appends
                // "User Id=u", which gives "Server=a;User Id=u;".
                DbConnectionStringBuilder.AppendKeyValuePair(sb, key, value);
                sb.Append(';');
            }
        }

        return sb.ToString();
    }

    /// <summary>
    /// Method that is used to validate connection string. It parses the connection string and returns the configured builder
    /// If validation resulted in error, error will be set
    /// </summary>
    /// <param name="url"></param>
    /// <returns></returns>
    public static (Exception? error, SqlConnectionStringBuilder? builder) Validate(string url)
    {
        try
        {
            // Encrypt=false is placed first so that an Encrypt key in url, which comes later,
            // overrides it. MARS and pooling are always turned off, whatever url says.
            SqlConnectionStringBuilder builder = new(GetUrlWithDisabledEncryption(url))
            {
                MultipleActiveResultSets = false,
                Pooling = false
            };
            builder.DataSource = builder.DataSource;

            return (null, builder);
        }
        catch (Exception ex)
        {
            return (ex, null);
        }
    }

    /// <summary>
    /// Disables encryption unless the url sets it explicitly
    /// </summary>
    /// <param name="url"></param>
    /// <returns></returns>
    private static string GetUrlWithDisabledEncryption(string url) => "Encrypt=false;" + url;
}
