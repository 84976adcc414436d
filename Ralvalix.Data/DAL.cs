/*
 * Runs SQL text or stored procedures through a ProviderFactory, so the same calls work with either
 * SQL Server or OLE DB types. Each method builds its own connection and command from the factory,
 * copies any caller parameters into provider-specific ones, and then fills a DataSet, returns a
 * reader, returns a scalar, or runs a non-query. No connection is kept between calls; the only
 * state is the factory and the connection string set in the constructor.
 */
using System;
using System.Data;
using System.Data.SqlClient;
namespace Ralvalix.Data
{
	/// <summary>
	/// The numeric value of each member indexes the type arrays in ProviderFactory, so SqlClient
	/// (0) and OLEDB (1) must keep this order.
	/// </summary>
	public enum ProviderType
	{
  		SqlClient,
  		OLEDB
	};
	
 	public class DAL
 	{	
  		private ProviderFactory m_pf=null;
  		private string m_connString="";

  		public DAL(string connString, ProviderType provider)
  		{
   			m_pf =new ProviderFactory(provider);
   			m_connString=connString;
  		}
  
   		/// <summary>
   		/// Only the name, DbType and value of each passed parameter are carried into a new provider
   		/// parameter; the fill runs the adapter's SelectCommand, which the factory has already
   		/// bound to the new connection.
   		/// </summary>
   		public DataSet ExecuteDataSet(string comText, CommandType comType, params IDataParameter[] parameters)
   		{
    		IDbConnection connection=m_pf.CreateConnection( m_connString );
    		IDataAdapter dataAdapter=m_pf.CreateDataAdapter(comText, connection );
    		IDbDataAdapter iDataA=(IDbDataAdapter)dataAdapter;
    
    		iDataA.SelectCommand.CommandType=comType;
    
    		for(int i=0; i <= parameters.GetUpperBound(0);i++)
    		{
     			iDataA.SelectCommand.Parameters.Add(
      			m_pf.CreateParameter(parameters[i].ParameterName, parameters[i].DbType, parameters[i].Value)); 
    		}
    
    		DataSet dataSet=new DataSet();
    		// Fill opens the closed connection itself and closes it again when done, so no
    		// explicit Open or Close is needed here.
    		dataAdapter.Fill(dataSet);
    
    		return dataSet;
   		}
   
   		public DataSet ExecuteDataSet(string comText, CommandType comType)
   		{
    		IDbConnection connection=m_pf.CreateConnection( m_connString );
    		IDataAdapter dataAdapter=m_pf.CreateDataAdapter(comText, connection );
    		IDbDataAdapter iDataA=(IDbDataAdapter)dataAdapter;
    
    		iDataA.SelectCommand.CommandType=comType;
    
    		DataSet dataSet=new DataSet();
    		dataAdapter.Fill(dataSet);
    
    		return dataSet;
   		}
   
  		public IDataReader ExecuteDataReader(string comText, CommandType comType)
  		{
    		IDbConnection connection=m_pf.CreateConnection( m_connString );
    		IDbCommand command=m_pf.CreateCommand(comText, connection );
    
    		command.CommandType=comType;
    
    		connection.Open();

    		// CloseConnection ties the connection's lifetime to the reader: the caller must close
    		// or dispose the returned reader, which then closes the connection.
    		return command.ExecuteReader(CommandBehavior.CloseConnection);
   		}
   
  		public IDataReader ExecuteDataReader(string comText, CommandType comType, params IDataParameter[] parameters)
  		{
    		IDbConnection connection=m_pf.CreateConnection( m_connString );
    		IDbCommand command=m_pf.CreateCommand(comText, connection );
    
    		command.CommandType=comType;
    
    		for(int i=0; i <= parameters.GetUpperBound(0);i++)
    		{
     			command.Parameters.Add(
      			m_pf.CreateParameter(parameters[i].ParameterName, parameters[i].DbType, parameters[i].Value)); 
    		}

    		connection.Open();

    		return command.ExecuteReader(CommandBehavior.CloseConnection);
  		}
   
   		/// <summary>
   		/// Runs the adapter's SelectCommand directly rather than filling a DataSet; a null result
   		/// converts to 0, and any failure, including a value that cannot become an Int32, is
   		/// rethrown as a plain Exception carrying only the original message.
   		/// </summary>
   		public int ExecuteScalar(string comText, CommandType comType, params IDataParameter[] parameters)
   		{
    		IDbConnection connection=m_pf.CreateConnection( m_connString );
    		IDataAdapter dataAdapter=m_pf.CreateDataAdapter(comText, connection );
    		IDbDataAdapter iDataA=(IDbDataAdapter)dataAdapter;
    
    		iDataA.SelectCommand.CommandType=comType;
    
    		for(int i=0; i <= parameters.GetUpperBound(0);i++)
    		{
     			iDataA.SelectCommand.Parameters.Add(
      			m_pf.CreateParameter(parameters[i].ParameterName, parameters[i].DbType, parameters[i].Value)); 
    		}

            try
            {
                connection.Open();

                return Convert.ToInt32(iDataA.SelectCommand.ExecuteScalar());
            }
            catch (Exception e)
            {
                throw new Exception(e.Message);
            }
            finally
            {
                // Runs whether the call succeeded or threw, so the connection opened above is
                // closed in both cases.
                connection.Close();
            }
   		}
   
   		/// <summary>
   		/// Unlike the parameterised overload, the value from the first column of the first row is
   		/// returned without conversion.
   		/// </summary>
   		public object ExecuteScalar(string comText, CommandType comType)
   		{
    		IDbConnection connection=m_pf.CreateConnection( m_connString );
    		IDataAdapter dataAdapter=m_pf.CreateDataAdapter(comText, connection );
    		IDbDataAdapter iDataA=(IDbDataAdapter)dataAdapter;
    
    		iDataA.SelectCommand.CommandType=comType;

            try
            {
                connection.Open();

                return iDataA.SelectCommand.ExecuteScalar();
            }
            catch (Exception e)
            {
                throw new Exception(e.Message);
            }
            finally
            {
                connection.Close();
            }
   		}
   
  		public void ExecuteNonQuery(string comText, CommandType comType, params IDataParameter[] parameters)
  		{
    		IDbConnection connection=m_pf.CreateConnection( m_connString );
    		IDbCommand command=m_pf.CreateCommand(comText, connection );
    
    		command.CommandType=comType;
    
    		for(int i=0; i <= parameters.GetUpperBound(0);i++)
    		{
     			command.Parameters.Add(
      			m_pf.CreateParameter(parameters[i].ParameterName, parameters[i].DbType, parameters[i].Value)); 
    		}

    		try
    		{
     			connection.Open();
     			// The bare throw keeps the original exception and its stack trace while still
     			// letting finally close the connection.
     			command.ExecuteNonQuery();
    		}
    		catch
    		{
            
     			throw;
    		}
    		finally
    		{
     			connection.Close();
     
    		}            

  		}

  		public void ExecuteNonQuery(string comText, CommandType comType)
  		{
    		IDbConnection connection=m_pf.CreateConnection( m_connString );
    		IDbCommand command=m_pf.CreateCommand(comText, connection );
    
    		command.CommandType=comType;
    
    		try
    		{
     			connection.Open();
     			command.ExecuteNonQuery();
    		}
    		catch
    		{
            
     			throw;
    		}
    		finally
    		{
     			connection.Close();
     
    		}  
  		}


	}
}
