/*
 * Builds dashboard view models for one member or for admins.
 */
namespace Elnolia.Web.Services;
using Elnolia.Web.Models;
public interface IDashboardService{Task<DashboardViewModel> GetMember(string userCode);Task<DashboardViewModel> GetAdmin();}
