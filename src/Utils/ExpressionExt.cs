/*
 * Reaches non-public SqlClient members by compiling expression trees into delegates: one reads
 * whether the connection's parser state has received column metadata, the other calls the
 * command's internal parameter-list builder. Each delegate is compiled on first use from the
 * runtime types of the instance passed in, then kept in a static field, so later calls skip
 * reflection and compilation.
 */
using System.Linq.Expressions;
using System.Reflection;
using Microsoft.Data.SqlClient;

namespace SqlServerDriver.Backend.Utils;

public static class ExpressionExt
{
    private static Func<SqlCommand, SqlConnection, SqlParameterCollection, string>? _cachedBuildParamList;
    
    public static string BuildParamList(this SqlCommand instance)
    {
        // The cached delegate takes the command, connection and parameters as arguments, so it
        // serves every command, not only the one it was built from.
        _cachedBuildParamList ??= BuildParamListLambda(instance);
        return _cachedBuildParamList(instance, instance.Connection, instance.Parameters);
    }

    private static Func<SqlConnection, bool>? _cachedHasReceivedColumnMetadata;

    public static bool HasReceivedColumnMetadata(this SqlConnection instance)
    {
        _cachedHasReceivedColumnMetadata ??= HasReceivedColumnMetadataLambda(instance);
        return _cachedHasReceivedColumnMetadata(instance);
    }

    private static Func<SqlConnection, bool> HasReceivedColumnMetadataLambda(this SqlConnection instance)
    {
        //INSTANCE
        ParameterExpression instanceParam = Expression.Parameter(instance.GetType());
        // Reads Parser, then its _physicalStateObj field, then that object's
        // HasReceivedColumnMetadata property; each member is found by name when the tree is built.
        return Expression.Lambda<Func<SqlConnection, bool>>(
            Expression.Property(Expression.Field(Expression.Property(instanceParam, "Parser"),
                "_physicalStateObj"), "HasReceivedColumnMetadata"),
            instanceParam).Compile();
    }

    private static Func<SqlCommand, SqlConnection, SqlParameterCollection, string> BuildParamListLambda(
        this SqlCommand instance)
    {
        //INSTANCE
        ParameterExpression instanceParam = Expression.Parameter(instance.GetType());
        ParameterExpression connectionParam = Expression.Parameter(instance.Connection.GetType());
        ParameterExpression parametersParam = Expression.Parameter(instance.Parameters.GetType());
        var parser = Expression.Property(connectionParam, "Parser");

        // The call passes the connection's parser, the parameter collection and a constant false.
        MethodInfo method = typeof(SqlCommand).GetMethod("BuildParamList",
            BindingFlags.Instance | BindingFlags.NonPublic);
        return Expression.Lambda<Func<SqlCommand, SqlConnection, SqlParameterCollection, string>>(
            Expression.Call(instanceParam, method,
                parser,
                parametersParam,
                Expression.Constant(false)), instanceParam, connectionParam, parametersParam).Compile();
    }
}
