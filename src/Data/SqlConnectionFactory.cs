/*
 * Returns a new, unopened SqlConnection built from the "DefaultConnection" connection string on
 * each call; the caller owns and disposes it.
 */
using System.Data;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Configuration;
using Elnolia.Web.Data;

namespace Elnolia.Web.Data;
public sealed class SqlConnectionFactory(IConfiguration configuration):ISqlConnectionFactory
{
    private readonly IConfiguration _configuration=configuration;

	
	public IDbConnection CreateConnection()
		=>new SqlConnection(_configuration.GetConnectionString("DefaultConnection"));
}
