/*
 * Statement entry holding the number of rows a statement affected.
 */
namespace SqlServerDriver.Backend.Sql.SqlReader.Statements.UpdateCounts
{
  public class UpdateCount : IUpdateCount
  {
    public UpdateCount(int rowsAffected) => RowsAffected = rowsAffected;

    public int RowsAffected { get; }
  }
}
