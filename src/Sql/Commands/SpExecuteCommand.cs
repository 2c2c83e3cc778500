/*
 * Calls sp_execute through the QueryCommand base to run a statement prepared earlier, such as one
 * whose handle SpPrepareCommand returns. The handle takes position 0, and the statement's own
 * parameters follow it.
 */
using System.Collections.Generic;
using System.Data;
using Microsoft.Data.SqlClient;
using SqlServerDriver.Backend.Converters.Get.Provider;

namespace SqlServerDriver.Backend.Sql.Commands
{
    internal class SpExecuteCommand : QueryCommand
    {
        private const string StatementHandleParameter = "@statementHandle";

        public SpExecuteCommand(SqlConnection connection, IValueGetterProvider provider)
            : base(connection, provider, CommandType.StoredProcedure, "sp_execute")
        {
        }

        public void UseStatementHandle(int handle)
        {
            var parameter = new SqlParameter
            {
                ParameterName = StatementHandleParameter,
                SqlDbType = SqlDbType.Int,
                Value = handle
            };
            AddParameter(parameter, 0);
        }

        public void UseParametersForStatement(IEnumerable<SqlParameter> statementParameters)
        {
            // Numbering starts at 1 because position 0 holds the handle. Parameters keep their
            // enumeration order, an empty sequence adds nothing, and each call starts again at 1.
            var index = 1;
            foreach (var parameter in statementParameters)
            {
                AddParameter(parameter, index++);
            }
        }
    }
}
