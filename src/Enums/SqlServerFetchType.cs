/*
 * Fetch type codes, each a distinct bit from 1 to 512.
 */
namespace SqlServerDriver.Backend.Enums;

public enum SqlServerFetchType
{
    FirstRow = 1,
    NextRow = 2,
    LastRow = 8,
    AbsoluteRowIndex = 16,
    RelativeRowIndex = 32,
    Refresh = 128,
    PreviousNoAdjust = 512
}
