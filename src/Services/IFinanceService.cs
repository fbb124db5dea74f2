/*
 * Records deposits and withdrawals for a user code, lists transactions that can be filtered by
 * type, and lets an admin set a status and note on pending ones.
 */
namespace Elnolia.Web.Services;
public interface IFinanceService
{
    Task CreateDeposit(string userCode,decimal amount,string? transactionId,string? screenshotPath);
    Task CreateWithdrawal(string userCode,decimal amount,string? remarks);
    Task<IEnumerable<dynamic>> GetTransactions(string userCode,string? type);
    Task<IEnumerable<dynamic>> GetPendingDeposits();
    Task<IEnumerable<dynamic>> GetPendingWithdrawals();
    Task UpdateDepositStatus(long id,string status,string adminCode,string? note);
    Task UpdateWithdrawalStatus(long id,string status,string adminCode,string? note);
}
