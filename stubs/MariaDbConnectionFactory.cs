// SQL Server stand-in: connections to the local MariaDB started by stubs/mariadb.sh.
// The one rewrite is T-SQL's "SELECT TOP (n) ..." into "SELECT ... LIMIT n"; nothing else is changed.
using System.Data;
using System.Data.Common;
using System.Diagnostics.CodeAnalysis;
using System.Text.RegularExpressions;
using MySqlConnector;

namespace Elnolia.Web.Data;

public sealed class MariaDbConnectionFactory(IConfiguration configuration) : ISqlConnectionFactory
{
    public IDbConnection CreateConnection()
        => new MariaDbConnection(new MySqlConnection(configuration.GetConnectionString("MariaDb")));
}

sealed class MariaDbConnection(MySqlConnection inner) : DbConnection
{
    [AllowNull] public override string ConnectionString { get => inner.ConnectionString; set => inner.ConnectionString = value; }
    public override string Database => inner.Database;
    public override string DataSource => inner.DataSource;
    public override string ServerVersion => inner.ServerVersion;
    public override ConnectionState State => inner.State;
    protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel) => inner.BeginTransaction(isolationLevel);
    public override void ChangeDatabase(string databaseName) => inner.ChangeDatabase(databaseName);
    public override void Close() => inner.Close();
    public override void Open() => inner.Open();
    public override Task OpenAsync(CancellationToken cancellationToken) => inner.OpenAsync(cancellationToken);
    protected override DbCommand CreateDbCommand() => new MariaDbCommand(inner.CreateCommand());
    protected override void Dispose(bool disposing) { if (disposing) inner.Dispose(); base.Dispose(disposing); }
}

sealed class MariaDbCommand(MySqlCommand inner) : DbCommand
{
    /// <summary>
    /// Only a parenthesised TOP (n) right after a SELECT that starts the whole text is rewritten,
    /// with LIMIT n appended at the very end after one trailing semicolon is dropped. SQL Server
    /// also accepts TOP n without parentheses and TOP inside subqueries or later statements, and
    /// those reach MariaDB unchanged here.
    /// </summary>
    static readonly Regex Top = new(@"^(\s*SELECT\s+)TOP\s*\(\s*(\d+)\s*\)\s*(.*?);?\s*$", RegexOptions.IgnoreCase | RegexOptions.Singleline);

    [AllowNull] public override string CommandText
    {
        get => inner.CommandText;
        set => inner.CommandText = value is null ? null : Top.Replace(value, "$1$3 LIMIT $2");
    }
    public override int CommandTimeout { get => inner.CommandTimeout; set => inner.CommandTimeout = value; }
    public override CommandType CommandType { get => inner.CommandType; set => inner.CommandType = value; }
    public override UpdateRowSource UpdatedRowSource { get => inner.UpdatedRowSource; set => inner.UpdatedRowSource = value; }
    protected override DbConnection? DbConnection { get => inner.Connection; set => inner.Connection = (MySqlConnection?)value; }
    protected override DbParameterCollection DbParameterCollection => inner.Parameters;
    protected override DbTransaction? DbTransaction { get => inner.Transaction; set => inner.Transaction = (MySqlTransaction?)value; }
    public override bool DesignTimeVisible { get; set; }
    public override void Cancel() => inner.Cancel();
    protected override DbParameter CreateDbParameter() => inner.CreateParameter();
    protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior) => inner.ExecuteReader(behavior);
    protected override async Task<DbDataReader> ExecuteDbDataReaderAsync(CommandBehavior behavior, CancellationToken cancellationToken)
        => await inner.ExecuteReaderAsync(behavior, cancellationToken);
    public override int ExecuteNonQuery() => inner.ExecuteNonQuery();
    public override Task<int> ExecuteNonQueryAsync(CancellationToken cancellationToken) => inner.ExecuteNonQueryAsync(cancellationToken);
    public override object? ExecuteScalar() => inner.ExecuteScalar();
    public override Task<object?> ExecuteScalarAsync(CancellationToken cancellationToken) => inner.ExecuteScalarAsync(cancellationToken);
    public override void Prepare() => inner.Prepare();
    protected override void Dispose(bool disposing) { if (disposing) inner.Dispose(); base.Dispose(disposing); }
}
