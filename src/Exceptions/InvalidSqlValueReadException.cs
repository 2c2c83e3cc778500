/*
 * Exception raised when a value read from SQL has a type other than the ones expected. Callers
 * cannot use the private constructor, so they create it through OfTypes.
 */
using System;
using System.Linq;

namespace SqlServerDriver.Backend.Exceptions;

public class InvalidSqlValueReadException : Exception
{
    /// <summary>
    /// The message lists the expected full type names joined by commas with no spaces. For example,
    /// Int32 and Int64 give "System.Int32,System.Int64".
    /// </summary>
    private InvalidSqlValueReadException(Type actualType, params Type[] expectedTypes) : base(
        $"Can't read value. Expected value to be of types: {string.Join(",", expectedTypes.Select(x => x.FullName))}, but the actual type was: {actualType.FullName}")
    {
    }

    public static InvalidSqlValueReadException OfTypes(Type actualType, params Type[] expectedTypes)
    {
        return new InvalidSqlValueReadException(actualType, expectedTypes);
    }
}
