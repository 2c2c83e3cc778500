/*
 * Parses a dotted version string into major and minor numbers and checks the major number against
 * fixed thresholds.
 */
using System;

namespace SqlServerDriver.Backend.Sql
{
  public class SqlServerVersion
  {
    public string FullVersion { get; }
    public int MajorVersion { get; }
    public int MinorVersion { get; }

    private const int KatmaiVersion = 10;
    private const int DenaliVersion = 11;

    public SqlServerVersion(string fullVersion)
    {
      FullVersion = fullVersion;

      // Example: "11.0.2100" gives major 11 and minor 0. A string with no dot makes parts[1]
      // throw, and non-numeric parts make Convert throw.
      var parts = fullVersion.Split('.');
      MajorVersion = Convert.ToInt32(parts[0]);
      MinorVersion = Convert.ToInt32(parts[1]);
    }

    /// <summary>
    /// Only the major number is compared, so any 11.x or higher passes.
    /// </summary>
    public bool IsDenaliOrNewer() => MajorVersion >= DenaliVersion;

    public bool IsKatmaiOrNewer() => MajorVersion >= KatmaiVersion;
  }
}
