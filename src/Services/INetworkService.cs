/*
 * Returns dynamic rows for a user code's network: direct, levels, or tree.
 */
namespace Elnolia.Web.Services;
public interface INetworkService
{
    Task<IEnumerable<dynamic>> GetDirect(string userCode);
    Task<IEnumerable<dynamic>> GetLevels(string userCode);
    Task<IEnumerable<dynamic>> GetTree(string userCode);
}
