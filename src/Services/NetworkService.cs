/*
 * Runs three read-only network queries. Each opens its own connection and calls a stored procedure
 * with the member code as the userCode parameter. It returns Dapper's dynamic rows typed as
 * objects, which Dapper buffers by default, so they can still be read after the using block
 * disposes the connection.
 */
using Dapper; using Elnolia.Web.Data; using System.Data; namespace Elnolia.Web.Services;
public sealed class NetworkService(ISqlConnectionFactory factory):INetworkService
{
    private readonly ISqlConnectionFactory _factory=factory;

    public async Task<IEnumerable<object>> GetDirect(string userCode)
    { using var db=_factory.CreateConnection(); return await db.QueryAsync("dbo.sp_Network_Direct", new{userCode}, commandType:CommandType.StoredProcedure); }
    public async Task<IEnumerable<object>> GetLevels(string userCode)
    { using var db=_factory.CreateConnection(); return await db.QueryAsync("dbo.sp_Network_LevelDetails", new{userCode}, commandType:CommandType.StoredProcedure); }
    public async Task<IEnumerable<object>> GetTree(string userCode)
    { using var db=_factory.CreateConnection(); return await db.QueryAsync("dbo.sp_Network_Tree", new{userCode}, commandType:CommandType.StoredProcedure); }
}
