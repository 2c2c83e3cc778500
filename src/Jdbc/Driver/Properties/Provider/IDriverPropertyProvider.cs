/*
 * Supplies the full set of driver properties as IDriverProperty descriptions.
 */
using JdbcDriver.Backend.Contracts.Interfaces;

namespace SqlServerDriver.Backend.Jdbc.Driver.Properties.Provider;

internal interface IDriverPropertyProvider
{
    IEnumerable<IDriverProperty> GetAll();
}
