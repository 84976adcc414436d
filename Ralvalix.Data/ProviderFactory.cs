/*
 * Creates ADO.NET connections, commands, parameters and data adapters for the provider chosen by
 * ProviderType, returning them through the provider-neutral System.Data interfaces. Each Create
 * method instantiates a concrete type picked from parallel arrays filled by m_initClass, indexed
 * by the enum's integer value, and sets the given properties on it.
 */
using System;
using System.Data;

using System.Data.SqlClient;

namespace Ralvalix.Data
{
 	public class ProviderFactory
 	{	 
  		private Type[] m_conType=null;
  		private Type[] m_comType=null;
  		private Type[] m_parmType=null;
  		private Type[] m_daType=null;

  		public ProviderFactory(ProviderType provider)
  		{
   			m_pType=provider;
   			m_initClass();
  		}

  		public ProviderFactory()
  		{
   			m_initClass();
  		}

  		/// <summary>
  		/// Defaults to SqlClient when the parameterless constructor is used.
  		/// </summary>
  		private ProviderType m_pType=ProviderType.SqlClient;
  		/// <summary>
  		/// Set only by the Provider setter, not by the constructor, so a provider passed to the
  		/// constructor can still be replaced once through the property; a second assignment throws
  		/// ReadOnlyException.
  		/// </summary>
  		private bool m_pTypeSet=false;

  		public ProviderType Provider
  		{
   			get
   			{
    			return m_pType;
   			}
   			set
   			{
    			if(m_pTypeSet)
    			{
     				throw new ReadOnlyException("Provider je već postavljen na: " + m_pType.ToString() ); 
    			}
    			m_pType=value;
    			m_pTypeSet=true;
   			}
  		}

  		public IDataAdapter CreateDataAdapter(string commandText, IDbConnection connection)
  		{
   			IDataAdapter da=(IDataAdapter)Activator.CreateInstance(m_daType[(int)m_pType],false);
			IDbDataAdapter iDa=(IDbDataAdapter)da;
			// The adapter's SelectCommand is bound to the supplied connection, which DAL relies on
			// to reach and configure the command.
			iDa.SelectCommand = CreateCommand( commandText, connection );
    		return da;
  		}

  		public  IDataParameter CreateParameter(string paramName, DbType paramType)
  		{
   			IDataParameter par=(IDataParameter)Activator.CreateInstance(m_parmType[(int)m_pType],false);
   			par.ParameterName=paramName;
   			par.DbType=paramType;
   			return par;  
  		}

  		public IDataParameter CreateParameter(string paramName, DbType paramType, object val)
  		{
   			IDataParameter par=(IDataParameter)Activator.CreateInstance(m_parmType[(int)m_pType],false);
   			par.ParameterName=paramName;
   			par.DbType=paramType;
   			par.Value=val;
   			return par;  
  		}
  
  		public IDbConnection CreateConnection(string connString)
  		{
   			IDbConnection conn = (IDbConnection)Activator.CreateInstance( m_conType[(int)m_pType], false );
   			conn.ConnectionString=connString;
   			return conn;
  		}
  
  		public  IDbCommand CreateCommand(string commandText, IDbConnection connection)
  		{
   			IDbCommand comm=(IDbCommand)Activator.CreateInstance(m_comType[(int)m_pType]);
   			comm.CommandText=commandText;
   			comm.Connection=connection;
   			return comm;
  		}

  		private void m_initClass()
  		{
   			// Element order must match ProviderType: index 0 holds the SqlClient types and index 1
   			// the OLE DB types.
   			m_conType= new Type[] { typeof(SqlConnection) , typeof(System.Data.OleDb.OleDbConnection) };
   			m_comType= new Type[] { typeof(SqlCommand)    , typeof(System.Data.OleDb.OleDbCommand) };
   			m_parmType=new Type[] { typeof(SqlParameter)  , typeof(System.Data.OleDb.OleDbParameter) };
			m_daType=  new Type[] { typeof(SqlDataAdapter), typeof(System.Data.OleDb.OleDbDataAdapter) };
  		}
	}
}
