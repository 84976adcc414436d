/*
 * Base class that owns one SQL Server connection for derived classes and disposes it when the
 * instance is disposed.
 */
using System;
using System.Data.SqlClient;
namespace Ralvalix.Data
{
	public class DALBase : IDisposable
	{
  		private SqlConnection m_connection;
		protected DALBase(string connString) 
		{
    		m_connection=new SqlConnection(connString);
		}
		protected SqlConnection Connection
		{
			get
			{
    			return m_connection;
			}
		}

  		public void Dispose()
  		{
    		m_connection.Dispose();
  		}
	}
}
