namespace Elnolia.Web.Services;
public interface IAccountService
{
    /// <summary>
    /// Ok reports success; Error carries the reason shown on failure.
    /// </summary>
    Task<(bool Ok,string? UserCode,string? Role,string? FullName,string Error)> ValidateLogin(string code, string password);
    /// <summary>
    /// Joining requires a sponsorId for referral placement.
    /// </summary>
    Task<(bool Created,string UserCode,string Error)> Join(string sponsorId, string name, string email, string mobile, string password);
}
