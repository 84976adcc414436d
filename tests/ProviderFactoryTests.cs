/*
 * Checks that a ProviderFactory set to SqlClient builds SqlClient connection, command, parameter
 * and adapter objects that carry the text and values given. Its Provider must accept a first value
 * and reject a second with a ReadOnlyException.
 */
using System.Data;
using System.Data.SqlClient;
using Ralvalix.Data;
using Xunit;

public class ProviderFactoryTests
{
	[Fact]
	public void SqlClientFactoryMakesSqlClientObjects()
	{
		ProviderFactory pf=new ProviderFactory(ProviderType.SqlClient);
		// The connection is never opened, so this address only has to come back unchanged through
		// ConnectionString.
		IDbConnection connection=pf.CreateConnection("Server=127.0.0.1,1;User Id=sa");
		Assert.IsType<SqlConnection>(connection);
		Assert.Equal("Server=127.0.0.1,1;User Id=sa",connection.ConnectionString);

		IDbCommand command=pf.CreateCommand("SELECT 1",connection);
		Assert.IsType<SqlCommand>(command);
		Assert.Equal("SELECT 1",command.CommandText);
		Assert.Same(connection,command.Connection);

		IDataParameter parameter=pf.CreateParameter("@ime",DbType.String,"Ana");
		Assert.IsType<SqlParameter>(parameter);
		Assert.Equal("@ime",parameter.ParameterName);
		Assert.Equal(DbType.String,parameter.DbType);
		Assert.Equal("Ana",parameter.Value);

		IDbDataAdapter adapter=(IDbDataAdapter)pf.CreateDataAdapter("SELECT 2",connection);
		Assert.IsType<SqlDataAdapter>(adapter);
		Assert.Equal("SELECT 2",adapter.SelectCommand.CommandText);
	}

	[Fact]
	public void ProviderCanBeSetOnlyOnce()
	{
		ProviderFactory pf=new ProviderFactory();
		pf.Provider=ProviderType.SqlClient;
		// The exception message names the provider already in place, and the value stays as it
		// was.
		ReadOnlyException e=Assert.Throws<ReadOnlyException>(() => pf.Provider=ProviderType.OLEDB);
		Assert.Equal("Provider je već postavljen na: SqlClient",e.Message);
		Assert.Equal(ProviderType.SqlClient,pf.Provider);
	}
}
