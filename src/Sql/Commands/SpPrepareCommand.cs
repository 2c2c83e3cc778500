/*
 * Calls sp_prepare through the NonQueryCommand base to compile a parameterized statement and
 * obtain a handle for later sp_execute calls. The constructor adds the handle output at position
 * 0. UseParametersDefinition and UseSql fill positions 1 and 2, and GetReturnedStatementHandle
 * reads the handle once the command has run.
 */
using System;
using System.Data;
using Microsoft.Data.SqlClient;

namespace SqlServerDriver.Backend.Sql.Commands
{
    internal class SpPrepareCommand : NonQueryCommand
    {
        private const string StatementHandleParameter = "@statementHandle";
        private const string ParametersDefinitionParameter = "@paramdef";
        private const string StatementParameter = "@stmt";

        public SpPrepareCommand(SqlConnection connection)
            : base(connection, CommandType.StoredProcedure, "sp_prepare")
        {
            AddStatementHandleParameter();
        }

        public void UseParametersDefinition(string parametersDefinition)
        {
            var parameter = new SqlParameter
            {
                ParameterName = ParametersDefinitionParameter,
                SqlDbType = SqlDbType.NVarChar,
                Value = parametersDefinition
            };
            AddParameter(parameter, 1);
        }

        public void UseSql(string sql)
        {
            var parameter = new SqlParameter
            {
                ParameterName = StatementParameter,
                SqlDbType = SqlDbType.NVarChar,
                Value = sql
            };
            AddParameter(parameter, 2);
        }

        public int GetReturnedStatementHandle()
        {
            return Convert.ToInt32(ReadOutParameter(StatementHandleParameter));
        }

        private void AddStatementHandleParameter()
        {
            var parameter = new SqlParameter
            {
                ParameterName = StatementHandleParameter,
                SqlDbType = SqlDbType.Int,
                Direction = ParameterDirection.Output
            };
            AddParameter(parameter, 0);
        }
    }
}
