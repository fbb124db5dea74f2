/*
 * Payment and bank-detail form models with no data annotations, so the payment controller checks
 * deposits and withdrawals by hand; Screenshot is nullable so that a missing upload can be
 * detected.
 */
using Microsoft.AspNetCore.Http;
namespace Elnolia.Web.Models;
public sealed class DepositViewModel
{
    public decimal Amount {get;set;}
    public string TransactionId {get;set;}="";
    public IFormFile? Screenshot {get;set;}
}
public sealed class WithdrawViewModel { public decimal Amount {get;set;} public string? Remarks {get;set;} }
public sealed class BankDetailsViewModel
{
    public string AccountHolder {get;set;}="";
    public string BankName {get;set;}="";
    public string AccountNumber {get;set;}="";
    public string Ifsc {get;set;}="";
    public string UpiId {get;set;}="";
}
