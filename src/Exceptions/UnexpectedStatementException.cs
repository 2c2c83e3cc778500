/*
 * Exception raised when a statement of the wrong type is received; it is created only through For,
 * and the message names both types by their short names.
 */
using System;

namespace SqlServerDriver.Backend.Exceptions;

public class UnexpectedStatementException : Exception
{
    private UnexpectedStatementException(string message) : base(message)
    {
    }

    public static UnexpectedStatementException For(Type expected, Type actual)
    {
        // A null actual type is written as the text "null" instead of causing an exception.
        return new UnexpectedStatementException(
            $"Expected to receive a statement of type: {expected.Name}, but received: {actual?.Name ?? "null"}");
    }
}
