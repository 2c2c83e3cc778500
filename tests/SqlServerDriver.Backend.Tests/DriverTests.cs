/*
 * Tests the driver entry points that need no server: URL acceptance, property info and a malformed
 * URL. Each test resolves IJdbcDriver from an Autofac container built with BackendModule, which is
 * the registration the backend ships with.
 */
using Autofac;
using JdbcDriver.Backend.Contracts.Exceptions;
using JdbcDriver.Backend.Contracts.Interfaces;
using SqlServerDriver.Backend;
using Xunit;

namespace SqlServerDriver.Backend.Tests;

public class DriverTests
{
    /// <summary>
    /// Builds a new container for each call, so the tests share no driver state.
    /// </summary>
    private static IJdbcDriver ResolveDriver()
    {
        var builder = new ContainerBuilder();
        builder.RegisterModule<BackendModule>();
        return builder.Build().Resolve<IJdbcDriver>();
    }

    [Fact]
    public void AcceptsUrl_TellsWellFormedFromMalformedConnectionStrings()
    {
        var driver = ResolveDriver();

        Assert.True(driver.AcceptsUrl("Server=127.0.0.1,1433;User ID=sa;Password=secret;Initial Catalog=master"));
        // An unknown keyword is enough for the connection string to be rejected.
        Assert.False(driver.AcceptsUrl("Server=127.0.0.1;No Such Keyword=1"));
    }

    [Fact]
    public void GetPropertyInfo_ReturnsTheUrlValuesButNotThePassword()
    {
        var driver = ResolveDriver();

        // The URL and the property dictionary are merged. The value with ";" and "=" has to come
        // back as one value, and Server is reported under its canonical key Data Source.
        var info = driver.GetPropertyInfo("Server=127.0.0.1,1433;User ID=sa;Password=secret",
                new Dictionary<string, string> { ["Initial Catalog"] = "sales", ["Application Name"] = "shop; east=1" })
            .ToDictionary(x => x.property.Name, x => x.value);

        Assert.Equal("127.0.0.1,1433", info["Data Source"]);
        Assert.Equal("sa", info["User ID"]);
        Assert.Equal("sales", info["Initial Catalog"]);
        Assert.Equal("shop; east=1", info["Application Name"]);
        // Encrypt is listed even though neither input sets it. The password from the URL is
        // reported as an empty string, not as "secret".
        Assert.Equal("False", info["Encrypt"]);
        Assert.Equal("", info["Password"]);
    }

    [Fact]
    public void Connect_WithMalformedUrl_FailsWithExpectedException()
    {
        var driver = ResolveDriver();

        // "soon" is not a number for Connect Timeout, and the driver reports that as its own
        // ExpectedException.
        Assert.Throws<ExpectedException>(() =>
            driver.Connect("Server=127.0.0.1;Connect Timeout=soon", new Dictionary<string, string>()));
    }
}
