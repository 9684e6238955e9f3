// Stand-in for SQL Server, which can't be had here. A DbContext on SQLite, so that the inserts and
// transactions that SQLFastInsert sends run for real; SQL Server's session setting
// SET DATEFORMAT ymd, which SQLite lacks, is accepted and does nothing, since SQLite keeps the
// y-m-d date text as it is given.
using System.Data.Common;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Diagnostics;

namespace SqlServer;

/// <summary>A database in the SQLite file that the connection string names.</summary>
public class SqlServerContext(string connectionString) : DbContext
{
    protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
        => optionsBuilder.UseSqlite(connectionString).AddInterceptors(new SessionSettingInterceptor());
}

/// <summary>Accepts SQL Server's SET DATEFORMAT without sending it to SQLite.</summary>
public class SessionSettingInterceptor : DbCommandInterceptor
{
    public override InterceptionResult<int> NonQueryExecuting(DbCommand command, CommandEventData eventData, InterceptionResult<int> result)
        => command.CommandText.Trim().StartsWith("SET DATEFORMAT ", StringComparison.OrdinalIgnoreCase)
            ? InterceptionResult<int>.SuppressWithResult(0)
            : result;
}
