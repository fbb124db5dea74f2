/*
 * Records member deposits and withdrawals and applies admin reviews to them. A deposit touches the
 * wallet only when it is approved. A withdrawal debits the wallet when it is requested, and its
 * review then either refunds the amount or moves the royalty charge into the royalty pool. Each
 * multi-step change runs through InTransaction, and Credit and Ledger write on the caller's
 * connection and transaction, so a wallet change and its WalletLedger row commit together.
 */
using System.Data;
using Dapper;
using Elnolia.Web.Data;

namespace Elnolia.Web.Services;

/// <summary>
/// Deposits and withdrawals and their review; each balance change writes its ledger row in the same transaction.
/// </summary>
public sealed class FinanceService(ISqlConnectionFactory factory) : IFinanceService
{
    private readonly ISqlConnectionFactory _factory = factory;

    public async Task CreateDeposit(string userCode, decimal amount, string? transactionId, string? screenshotPath)
    {
        using var db = _factory.CreateConnection();
        // Only a Pending row is written; the wallet stays unchanged until UpdateDepositStatus
        // approves the deposit.
        await db.ExecuteAsync("INSERT dbo.Deposits(UserCode,Amount,TransactionId,ScreenshotPath,Status) VALUES(@userCode,@amount,@transactionId,@screenshotPath,'Pending')",
            new { userCode, amount, transactionId, screenshotPath });
    }

    /// <summary>
    /// The amount leaves the wallet at once; the request keeps its 10% royalty charge and the net payable.
    /// </summary>
    public Task CreateWithdrawal(string userCode, decimal amount, string? remarks) => InTransaction(async (db, tx) =>
    {
        // The balance check and the debit happen in one conditional UPDATE. Zero affected rows,
        // from a missing wallet or a balance below the amount, throws before anything else is
        // written.
        if (await db.ExecuteAsync("UPDATE dbo.Wallets SET AvailableBalance=AvailableBalance-@amount WHERE UserCode=@userCode AND AvailableBalance>=@amount",
            new { userCode, amount }, tx) == 0)
            throw new InvalidOperationException("Insufficient wallet balance.");
        // The charge is 10% rounded to cents with the default to-even rule of Math.Round: 123.45
        // gives 12.345, which rounds to 12.34, leaving 111.11 net payable.
        var charge = Math.Round(amount * 0.10m, 2);
        await db.ExecuteAsync("INSERT dbo.Withdrawals(UserCode,Amount,RoyaltyCharge,NetPayable,Remarks,Status) VALUES(@userCode,@amount,@charge,@net,@remarks,'Pending')",
            new { userCode, amount, charge, net = amount - charge, remarks }, tx);
        // The ledger records the full amount, not the net payable.
        await Ledger(db, tx, userCode, -amount, "Withdrawal", "Withdrawal request", userCode);
    });

    public async Task<IEnumerable<dynamic>> GetTransactions(string userCode, string? type)
    {
        using var db = _factory.CreateConnection();
        // Deposit rows show NetPayable equal to Amount and their TransactionId as Reference, while
        // withdrawal rows show their Remarks. A null type or 'All' returns both kinds, newest
        // first.
        return await db.QueryAsync("""
            SELECT t.* FROM (
             SELECT 'Deposit' AS Type,DepositId AS RequestId,Amount,Amount AS NetPayable,TransactionId AS Reference,Status,ReviewNote,CreatedAt
              FROM dbo.Deposits WHERE UserCode=@userCode
             UNION ALL
             SELECT 'Withdrawal',WithdrawalId,Amount,NetPayable,Remarks,Status,ReviewNote,CreatedAt FROM dbo.Withdrawals WHERE UserCode=@userCode) t
            WHERE @type IS NULL OR @type='All' OR t.Type=@type ORDER BY t.CreatedAt DESC
            """, new { userCode, type });
    }

    public async Task<IEnumerable<dynamic>> GetPendingDeposits()
    {
        using var db = _factory.CreateConnection();
        return await db.QueryAsync("""
            SELECT d.DepositId,d.UserCode,u.FullName,d.Amount,d.TransactionId,d.CreatedAt,d.ScreenshotPath
            FROM dbo.Deposits d JOIN dbo.Users u ON u.UserCode=d.UserCode WHERE d.Status='Pending' ORDER BY d.DepositId
            """);
    }

    public async Task<IEnumerable<dynamic>> GetPendingWithdrawals()
    {
        using var db = _factory.CreateConnection();
        return await db.QueryAsync("""
            SELECT w.WithdrawalId,w.UserCode,u.FullName,w.Amount,w.RoyaltyCharge,w.NetPayable,w.Remarks,w.CreatedAt
            FROM dbo.Withdrawals w JOIN dbo.Users u ON u.UserCode=w.UserCode WHERE w.Status='Pending' ORDER BY w.WithdrawalId
            """);
    }

    /// <summary>
    /// Only a Pending deposit changes; its approval credits the wallet.
    /// </summary>
    public Task UpdateDepositStatus(long id, string status, string adminCode, string? note) => InTransaction(async (db, tx) =>
    {
        // The Status='Pending' condition means a second review of the same deposit changes
        // nothing, so the deposit cannot be credited twice. A status other than Approved is saved
        // without a credit.
        if (await db.ExecuteAsync("UPDATE dbo.Deposits SET Status=@status,ReviewedBy=@adminCode,ReviewNote=@note,ReviewedAt=SYSUTCDATETIME() WHERE DepositId=@id AND Status='Pending'",
            new { id, status, adminCode, note }, tx) == 0 || status != "Approved") return;
        var deposit = await db.QuerySingleAsync("SELECT UserCode,Amount FROM dbo.Deposits WHERE DepositId=@id", new { id }, tx);
        await Credit(db, tx, (string)deposit.UserCode, (decimal)deposit.Amount, "Deposit", $"Deposit #{id} approved", adminCode);
    });

    /// <summary>
    /// Only a Pending withdrawal changes; approval moves its royalty charge into the pool, rejection returns the amount.
    /// </summary>
    public Task UpdateWithdrawalStatus(long id, string status, string adminCode, string? note) => InTransaction(async (db, tx) =>
    {
        if (await db.ExecuteAsync("UPDATE dbo.Withdrawals SET Status=@status,ReviewedBy=@adminCode,ReviewNote=@note,ReviewedAt=SYSUTCDATETIME() WHERE WithdrawalId=@id AND Status='Pending'",
            new { id, status, adminCode, note }, tx) == 0) return;
        var w = await db.QuerySingleAsync("SELECT UserCode,Amount,RoyaltyCharge FROM dbo.Withdrawals WHERE WithdrawalId=@id", new { id }, tx);
        // A rejection refunds the whole amount, charge included; any other status falls through to
        // the approval path.
        if (status == "Rejected")
        {
            await Credit(db, tx, (string)w.UserCode, (decimal)w.Amount, "WithdrawalReturn", $"Withdrawal #{id} rejected", adminCode);
            return;
        }
        // The charge goes to the pool with the lowest PoolId.
        var poolId = await db.ExecuteScalarAsync<int>("SELECT MIN(PoolId) FROM dbo.RoyaltyCashWallet", null, tx);
        await db.ExecuteAsync("""
            UPDATE dbo.RoyaltyCashWallet SET Balance=Balance+@charge WHERE PoolId=@poolId;
            INSERT dbo.RoyaltyCashLedger(PoolId,Amount,EntryType,Note,CreatedBy) VALUES(@poolId,@charge,'WithdrawalCharge',@reason,@adminCode);
            """, new { poolId, charge = (decimal)w.RoyaltyCharge, reason = $"Withdrawal #{id} charge", adminCode }, tx);
    });

    /// <summary>
    /// Adds the amount to the wallet and writes its ledger row.
    /// </summary>
    private static async Task Credit(IDbConnection db, IDbTransaction tx, string userCode, decimal amount, string entryType, string reason, string createdBy)
    {
        // The ledger row is written whether or not the UPDATE matched a wallet row.
        await db.ExecuteAsync("UPDATE dbo.Wallets SET AvailableBalance=AvailableBalance+@amount WHERE UserCode=@userCode", new { userCode, amount }, tx);
        await Ledger(db, tx, userCode, amount, entryType, reason, createdBy);
    }

    /// <summary>
    /// Writes one signed ledger row for a balance change.
    /// </summary>
    private static Task Ledger(IDbConnection db, IDbTransaction tx, string userCode, decimal amount, string entryType, string reason, string createdBy)
        => db.ExecuteAsync("INSERT dbo.WalletLedger(UserCode,Amount,EntryType,Reason,CreatedBy) VALUES(@userCode,@amount,@entryType,@reason,@createdBy)",
            new { userCode, amount, entryType, reason, createdBy }, tx);

    /// <summary>
    /// Opens the connection because BeginTransaction needs it open, and commits only after work
    /// finishes. An exception from work, such as the balance error in CreateWithdrawal, skips
    /// Commit, so nothing is committed.
    /// </summary>
    private async Task InTransaction(Func<IDbConnection, IDbTransaction, Task> work)
    {
        using var db = _factory.CreateConnection();
        db.Open();
        using var tx = db.BeginTransaction();
        await work(db, tx);
        tx.Commit();
    }
}
