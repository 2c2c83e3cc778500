/*
 * Cursor scroll types, each a distinct single-bit code from 1 to 16.
 */
namespace SqlServerDriver.Backend.Enums;

public enum CursorType
{
    KeySetDriven = 1,
    Dynamic = 2,
    ForwardOnly = 4,
    Static = 8,
    FastForwardOnly = 16
}
