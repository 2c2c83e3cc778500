/*
 * Row change codes 1, 2 and 4, the same values Engine.Change reads as update, delete and insert.
 */
namespace SqlServerDriver.Backend.Enums;

public enum CursorOperationType
{
    Update = 1,
    Delete = 2,
    Insert = 4
}
