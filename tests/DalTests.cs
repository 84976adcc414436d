using System;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Threading;
using Ralvalix.Data;
using Xunit;

public class DalTests
{
	readonly string connString;
	readonly DAL dal;

	// each test gets its own SQL Server stand-in, with the table Imena holding Ana 1 and Marko 2
	public DalTests()
	{
		// Port 0 lets the operating system pick a free port, which is read back through
		// server.Port to build the connection string.
		SqlServer server=new SqlServer(0,Path.GetTempFileName());
		// Accept loops forever, so it runs on a background thread that cannot keep the test
		// process alive.
		new Thread(server.Accept) { IsBackground=true }.Start();
		connString="Server=127.0.0.1," + server.Port + ";User Id=sa;Password=x";
		dal=new DAL(connString,ProviderType.SqlClient);
		dal.ExecuteNonQuery("CREATE TABLE Imena (Ime nvarchar(50), Broj int)",CommandType.Text);
		dal.ExecuteNonQuery("INSERT INTO Imena VALUES (@ime, @broj)",CommandType.Text,new SqlParameter("@ime","Ana"),new SqlParameter("@broj",1));
		dal.ExecuteNonQuery("INSERT INTO Imena VALUES (@ime, @broj)",CommandType.Text,new SqlParameter("@ime","Marko"),new SqlParameter("@broj",2));
	}

	[Fact]
	public void ExecuteNonQueryRunsCommandsWithAndWithoutParameters()
	{
		dal.ExecuteNonQuery("DELETE FROM Imena WHERE Broj=@broj",CommandType.Text,new SqlParameter("@broj",1));
		dal.ExecuteNonQuery("UPDATE Imena SET Ime='Iva'",CommandType.Text);
		// Deleting Broj 1 removes Ana and the update renames every row left, so only the single
		// row Iva remains to concatenate.
		Assert.Equal("Iva",dal.ExecuteScalar("SELECT group_concat(Ime) FROM Imena",CommandType.Text));
	}

	[Fact]
	public void ExecuteScalarReturnsTheFirstColumnOfTheFirstRow()
	{
		Assert.Equal(2,dal.ExecuteScalar("SELECT Broj, Ime FROM Imena WHERE Ime=@ime",CommandType.Text,new SqlParameter("@ime","Marko")));
		Assert.Equal("Ana",dal.ExecuteScalar("SELECT Ime FROM Imena ORDER BY Broj",CommandType.Text));
	}

	[Fact]
	public void ExecuteDataSetFillsTheRows()
	{
		DataRowCollection rows=dal.ExecuteDataSet("SELECT Ime, Broj FROM Imena ORDER BY Broj",CommandType.Text).Tables[0].Rows;
		Assert.Equal(new object[] { "Ana", 1 },rows[0].ItemArray);
		Assert.Equal(new object[] { "Marko", 2 },rows[1].ItemArray);
		DataTable some=dal.ExecuteDataSet("SELECT Ime FROM Imena WHERE Broj>@broj",CommandType.Text,new SqlParameter("@broj",1)).Tables[0];
		// The filter Broj>1 keeps only Marko's row, so Select must yield exactly one row.
		Assert.Equal("Marko",Assert.Single(some.Select())[0]);
	}

	[Fact]
	public void ExecuteDataReaderReadsTheRows()
	{
		IDataReader reader=dal.ExecuteDataReader("SELECT Ime FROM Imena WHERE Broj<@broj ORDER BY Broj",CommandType.Text,new SqlParameter("@broj",3));
		// Broj<3 keeps both rows in Broj order, and a third Read must return false.
		Assert.True(reader.Read() && reader.GetString(0)=="Ana" && reader.Read() && reader.GetString(0)=="Marko" && !reader.Read());
		reader.Close();
		reader=dal.ExecuteDataReader("SELECT Broj FROM Imena ORDER BY Broj DESC",CommandType.Text);
		Assert.True(reader.Read() && reader.GetInt32(0)==2 && reader.Read() && reader.GetInt32(0)==1 && !reader.Read());
		reader.Close();
	}

	[Fact]
	public void FailingCommandsRaiseTheServersMessage()
	{
		// Assert.Throws matches the exact type, so ExecuteScalar is expected to throw a plain
		// Exception carrying the server's text, while ExecuteNonQuery passes the SqlException
		// through.
		Assert.Contains("no such table: Nema",Assert.Throws<Exception>(() => dal.ExecuteScalar("SELECT 1 FROM Nema",CommandType.Text)).Message);
		Assert.Contains("no such table: Nema",Assert.Throws<SqlException>(() => dal.ExecuteNonQuery("DELETE FROM Nema",CommandType.Text)).Message);
		Assert.Contains("no stored procedures",Assert.Throws<SqlException>(() => dal.ExecuteNonQuery("Imena",CommandType.StoredProcedure)).Message);
	}

	class Podaci : DALBase
	{
		public Podaci(string connString) : base(connString) {}
		/// <summary>
		/// Exposes DALBase's Connection so the test can observe its state before and after Dispose.
		/// </summary>
		public SqlConnection Veza { get { return Connection; } }
	}

	[Fact]
	public void DALBaseHoldsAConnectionAndDisposesIt()
	{
		Podaci podaci=new Podaci(connString);
		podaci.Veza.Open();
		Assert.Equal(ConnectionState.Open,podaci.Veza.State);
		podaci.Dispose();
		Assert.Equal(ConnectionState.Closed,podaci.Veza.State);
		// Disposal is expected to close the connection and also clear its connection string.
		Assert.Equal("",podaci.Veza.ConnectionString);
	}
}
