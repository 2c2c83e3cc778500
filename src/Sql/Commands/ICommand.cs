/*
 * A disposable command with a BeforeExecuted signal and a Drain call; the generic form only adds a
 * covariant type T.
 */
using JetBrains.Collections.Viewable;
using JetBrains.Core;

namespace SqlServerDriver.Backend.Sql.Commands;

internal interface ICommand : IDisposable
{
    ISource<Unit> BeforeExecuted { get; }

    void Drain();
}

internal interface ICommand<out T> : ICommand
{
}
