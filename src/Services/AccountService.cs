/*
 * Signs members in and registers new ones against dbo.Users through the connection factory.
 * ValidateLogin reports a failure through the Error text of the returned tuple, not through an
 * exception. Join runs the sponsor check, the ID search and both inserts on one connection and
 * transaction. It stores the user with a BCrypt hash and opens a wallet with a zero balance.
 */
using System.Security.Cryptography;
using Dapper;
using Elnolia.Web.Data;

namespace Elnolia.Web.Services;

/// <summary>
/// Sign-in and joining against dbo.Users; passwords are kept as BCrypt hashes.
/// </summary>
public sealed class AccountService(ISqlConnectionFactory factory) : IAccountService
{
    private readonly ISqlConnectionFactory _factory = factory;

    public async Task<(bool Ok, string? UserCode, string? Role, string? FullName, string Error)> ValidateLogin(string code, string password)
    {
        using var db = _factory.CreateConnection();
        var user = await db.QuerySingleOrDefaultAsync(
            "SELECT UserCode,FullName,PasswordHash,RoleName,IsActive FROM dbo.Users WHERE UserCode=@code", new { code });
        // An unknown ID and a wrong password give the same message, and the active flag is checked
        // only after the password matches, so the inactive message needs correct credentials.
        if (user is null || !BCrypt.Net.BCrypt.Verify(password, (string)user.PasswordHash))
            return (false, null, null, null, "Invalid Elnolia ID or password.");
        if (!(bool)user.IsActive)
            return (false, null, null, null, "This ID is inactive. Please contact the administrator.");
        return (true, (string)user.UserCode, (string)user.RoleName, (string)user.FullName, "");
    }

    /// <summary>
    /// The sponsor check, the new user and the new wallet run in one transaction.
    /// </summary>
    public async Task<(bool Created, string UserCode, string Error)> Join(string sponsorId, string name, string email, string mobile, string password)
    {
        using var db = _factory.CreateConnection();
        db.Open();
        using var tx = db.BeginTransaction();
        if (await db.ExecuteScalarAsync<int>("SELECT COUNT(*) FROM dbo.Users WHERE UserCode=@sponsorId AND IsActive=1", new { sponsorId }, tx) == 0)
            return (false, "", "Sponsor ID was not found or is inactive.");
        string code;
        // A code is EL plus a zero-padded six-digit number, so 42 gives EL000042; the loop draws
        // again while an existing user already has that code.
        do code = "EL" + RandomNumberGenerator.GetInt32(1_000_000).ToString("D6");
        while (await db.ExecuteScalarAsync<int>("SELECT COUNT(*) FROM dbo.Users WHERE UserCode=@code", new { code }, tx) > 0);
        await db.ExecuteAsync("""
            INSERT dbo.Users(UserCode,SponsorCode,FullName,Email,Mobile,PasswordHash,RoleName,IsActive)
            VALUES(@code,@sponsorId,@name,@email,@mobile,@hash,'Member',1)
            """, new { code, sponsorId, name, email, mobile, hash = BCrypt.Net.BCrypt.HashPassword(password) }, tx);
        await db.ExecuteAsync("INSERT dbo.Wallets(UserCode,AvailableBalance) VALUES(@code,0)", new { code }, tx);
        tx.Commit();
        return (true, code, "");
    }
}
