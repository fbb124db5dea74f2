/*
 * Supplies a new database connection each time callers ask for one.
 */
using System.Data;
namespace Elnolia.Web.Data;
public interface ISqlConnectionFactory{IDbConnection CreateConnection();}
