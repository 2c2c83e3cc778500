/*
 * Builds a call to sp_cursorprepare on the NonQueryCommand base, which prepares a cursor statement
 * without opening a cursor. The constructor places the statement-handle output at position 0 and a
 * fixed options value at position 3. UseParametersDefinition, UseSql, UseCursorType and
 * UseConcurrency fill positions 1, 2, 4 and 5. After the command runs, GetReturnedStatementHandle
 * reads the handle the server assigned.
 */
using System;
using System.Data;
using Microsoft.Data.SqlClient;
using SqlServerDriver.Backend.Enums;

namespace SqlServerDriver.Backend.Sql.Commands
{
    internal class SpCursorPrepareCommand : NonQueryCommand
    {
        private const string StatementHandleParameter = "@statementHandle";
        private const string ParametersDefinitionParameter = "@paramdef";
        private const string ConcurrencyParameter = "@ccopt";
        private const string CursorTypeParameter = "@scrollopt";
        private const string StatementParameter = "@stmt";
        private const string OptionsParameter = "@options";

        public SpCursorPrepareCommand(SqlConnection connection) : base(
            connection, CommandType.StoredProcedure,
            "sp_cursorprepare"
        )
        {
            AddStatementHandleParameter();
            AddOptionsParameter();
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

        /// <summary>
        /// Unlike in SpCursorOpenCommand, cursor type and concurrency are plain inputs here, so no
        /// value the server may adjust is read back.
        /// </summary>
        public void UseCursorType(CursorType cursorType)
        {
            var parameter = new SqlParameter
            {
                ParameterName = CursorTypeParameter,
                SqlDbType = SqlDbType.Int,
                Value = cursorType
            };
            AddParameter(parameter, 4);
        }

        public void UseConcurrency(CursorConcurrency concurrency)
        {
            var parameter = new SqlParameter
            {
                ParameterName = ConcurrencyParameter,
                SqlDbType = SqlDbType.Int,
                Value = concurrency
            };
            AddParameter(parameter, 5);
        }

        /// <summary>
        /// If the out value is DBNull, Convert.ToInt32 throws, so call this only after the command
        /// has run.
        /// </summary>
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

        private void AddOptionsParameter()
        {
            var parameter = new SqlParameter
            {
                ParameterName = OptionsParameter,
                SqlDbType = SqlDbType.Int,
                Value = 0x1
            };
            AddParameter(parameter, 3);
        }
    }
}
