using System;
using System.Data;
using System.Data.SqlClient;
using Ralvalix.Data;

namespace DalExample
{
	// Stores the names it is given, then prints all the stored ones: DalExample.exe CONNECTION-STRING NAME...
	class Program
	{
		static void Main(string[] args)
		{
			DAL dal=new DAL(args[0],ProviderType.SqlClient);
			try
			{
				// Only this SqlException is swallowed, so a later run appends to the names already
				// stored.
				dal.ExecuteNonQuery("CREATE TABLE Imena (Ime nvarchar(50))",CommandType.Text);
			}
			catch (SqlException)
			{
				// made by an earlier run
			}
			// args[0] is the connection string; the names start at args[1].
			for (int i=1; i<args.Length; i++)
				dal.ExecuteNonQuery("INSERT INTO Imena (Ime) VALUES (@ime)",CommandType.Text,new SqlParameter("@ime",args[i]));

			Console.WriteLine("Count: " + dal.ExecuteScalar("SELECT COUNT(*) FROM Imena",CommandType.Text));
			foreach (DataRow row in dal.ExecuteDataSet("SELECT Ime FROM Imena",CommandType.Text).Tables[0].Rows)
				Console.WriteLine("DataSet: " + row["Ime"]);
			IDataReader reader=dal.ExecuteDataReader("SELECT Ime FROM Imena",CommandType.Text);
			while (reader.Read())
				Console.WriteLine("DataReader: " + reader.GetString(0));
			// Closing the reader also closes its connection, since DAL opens it with
			// CloseConnection.
			reader.Close();
		}
	}
}
