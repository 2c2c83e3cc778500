/*
 * Kinds of statement execution, numbered 0 to 3 in declaration order.
 */
namespace SqlServerDriver.Backend.Enums;

public enum ExecutionMethod
{
    Execute = 0,
    Query = 1,
    Update = 2,
    Batch = 3
}
