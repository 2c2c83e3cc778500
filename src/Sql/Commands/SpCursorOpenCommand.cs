/*
 * Wraps a call to the sp_cursoropen stored procedure on the QueryCommand base. The constructor
 * registers two output slots: the cursor handle at position 0 and the row count at position 4.
 * Callers then fill positions 1 to 3 with UseSql, UseCursorType and UseConcurrency before the base
 * runs the command. The Get methods read the output and input-output values back, so they are only
 * meaningful after execution.
 */
using System;
using System.Data;
using Microsoft.Data.SqlClient;
using SqlServerDriver.Backend.Converters.Get.Provider;
using SqlServerDriver.Backend.Enums;

namespace SqlServerDriver.Backend.Sql.Commands
{
    internal class SpCursorOpenCommand : QueryCommand
    {
        /// <summary>
        /// These names must match the procedure's own parameter names, because each name is sent to
        /// the server and is also used to look the value up again in ReadOutParameter.
        /// </summary>
        private const string CursorParameter = "@cursor";
        private const string ConcurrencyParameter = "@ccopt";
        private const string CursorTypeParameter = "@scrollopt";
        private const string StatementParameter = "@stmt";
        private const string RowsCountParameter = "@rowcount";

        public SpCursorOpenCommand(SqlConnection connection, IValueGetterProvider valueGetterProvider)
            : base(connection, valueGetterProvider, CommandType.StoredProcedure, "sp_cursoropen")
        {
            AddCursorParameter();
            AddRowsCountParameter();
        }

        public void UseSql(string sql)
        {
            var parameter = new SqlParameter
            {
                ParameterName = StatementParameter,
                SqlDbType = SqlDbType.NVarChar,
                Value = sql
            };
            AddParameter(parameter, 1);
        }

        public void UseCursorType(CursorType cursorType)
        {
            // This is sent as InputOutput because the server can reply with different scroll
            // options than requested, and GetReturnedCursorType reads that reply back.
            var parameter = new SqlParameter
            {
                ParameterName = CursorTypeParameter,
                SqlDbType = SqlDbType.Int,
                Direction = ParameterDirection.InputOutput,
                Value = cursorType
            };
            AddParameter(parameter, 2);
        }

        public void UseConcurrency(CursorConcurrency concurrency)
        {
            var parameter = new SqlParameter
            {
                ParameterName = ConcurrencyParameter,
                SqlDbType = SqlDbType.Int,
                Direction = ParameterDirection.InputOutput,
                Value = concurrency
            };
            AddParameter(parameter, 3);
        }

        public int GetReturnedRowsCount()
        {
            return Convert.ToInt32(ReadOutParameter(RowsCountParameter));
        }

        public int GetReturnedCursorHandle()
        {
            return Convert.ToInt32(ReadOutParameter(CursorParameter));
        }

        public CursorType GetReturnedCursorType()
        {
            // Only the low five bits are kept, so any higher flag bits in the server's reply are
            // dropped before the cast; for example, a returned 0x41 becomes 0x01.
            return (CursorType) (Convert.ToInt32(ReadOutParameter(CursorTypeParameter)) & 0x1f);
        }

        public CursorConcurrency GetReturnedCursorConcurrency()
        {
            // The same masking is applied with four bits, so a returned 0x25 becomes 0x05.
            return (CursorConcurrency) (Convert.ToInt32(ReadOutParameter(ConcurrencyParameter)) & 0xf);
        }

        private void AddCursorParameter()
        {
            var parameter = new SqlParameter
            {
                ParameterName = CursorParameter,
                SqlDbType = SqlDbType.Int,
                Direction = ParameterDirection.Output
            };
            AddParameter(parameter, 0);
        }

        private void AddRowsCountParameter()
        {
            var parameter = new SqlParameter
            {
                ParameterName = RowsCountParameter,
                SqlDbType = SqlDbType.Int,
                Direction = ParameterDirection.Output
            };
            AddParameter(parameter, 4);
        }
    }
}
