namespace Elnolia.Web.Services;
public interface IAccountService
{
    /// <summary>
    /// ok reports success; message carries the reason shown on failure.
    /// </summary>
    Task<(bool ok,string code,string role,string name,string message)> ValidateLogin(string code, string password);
    /// <summary>
    /// Joining requires a sponsorId for referral placement.
    /// </summary>
    Task<(bool ok,string code,string message)> Join(string sponsorId, string name, string email, string mobile, string password);
}
