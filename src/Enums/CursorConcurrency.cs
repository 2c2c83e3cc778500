/*
 * Cursor concurrency options as bit flags that combine with bitwise or.
 */
namespace SqlServerDriver.Backend.Enums;

[Flags]
public enum CursorConcurrency
{
    Readonly = 1,
    ScrollLocks = 2,
    Optimistic = 4,
    OptimisticValues = 8,
    AllowDirect = 8192,
    UpdateInPlace = 16384
}
