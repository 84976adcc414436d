// Stand-in for Microsoft SQL Server, for the DAL's tests and example. It listens on 127.0.0.1 and answers the TDS
// messages that SqlClient sends for the DAL's calls (prelogin, login, SQL batch, sp_executesql); the SQL itself runs
// in SQLite on the database file it is given. No TLS, no credentials checked, no stored procedures.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Mono.Data.Sqlite;

public class SqlServer
{
	static readonly byte[] collation={ 0x09, 0x04, 0xD0, 0x00, 0x34 };
	// PRELOGIN reply: VERSION (offset 11, 6 bytes) and ENCRYPTION (offset 17, 1 byte: 2, not supported)
	static readonly byte[] prelogin={ 0x00, 0, 11, 0, 6, 0x01, 0, 17, 0, 1, 0xFF, 15, 0, 0x07, 0xD0, 0, 0, 2 };
	private TcpListener m_listener;
	private SqliteConnection m_db;

	public SqlServer(int port, string databaseFile)
	{
		m_db=new SqliteConnection("Data Source=" + databaseFile);
		m_db.Open();
		m_listener=new TcpListener(IPAddress.Loopback,port);
		m_listener.Start();
		Port=((IPEndPoint)m_listener.LocalEndpoint).Port;
	}

	public readonly int Port;

	public static void Main(string[] args)
	{
		SqlServer server=new SqlServer(int.Parse(args[0]),args[1]);
		Console.WriteLine("SQL Server stand-in on 127.0.0.1," + server.Port);
		server.Accept();
	}

	public void Accept()
	{
		while (true)
		{
			NetworkStream client=m_listener.AcceptTcpClient().GetStream();
			new Thread(() => Serve(client)) { IsBackground=true }.Start();
		}
	}

	private void Serve(Stream client)
	{
		try
		{
			while (true)
			{
				byte type=0;
				MemoryStream message=new MemoryStream();
				for (bool last=false; !last; )
				{
					byte[] header=Read(client,8);
					type=header[0];
					last=(header[1] & 1)!=0;
					int length=(header[2]<<8 | header[3]) - 8;
					message.Write(Read(client,length),0,length);
				}
				MemoryStream reply=new MemoryStream();
				try
				{
					Answer(type,message.ToArray(),new BinaryWriter(reply));
				}
				catch (Exception x)
				{
					reply.SetLength(0);
					Error(new BinaryWriter(reply),x.Message);
				}
				Send(client,reply.ToArray());
			}
		}
		catch (IOException)
		{
			client.Close();
		}
	}

	private void Answer(byte type, byte[] message, BinaryWriter r)
	{
		if (type==0x12)
		{
			r.Write(prelogin);
		}
		else if (type==0x10)
		{
			Token(r,0xE3,t => { t.Write((byte)7); t.Write((byte)5); t.Write(collation); t.Write((byte)0); });
			Token(r,0xAD,t => { t.Write((byte)1); t.Write(new byte[] { 0x74, 0, 0, 4 }); Name(t,"SqlServer stand-in"); t.Write(new byte[] { 1, 0, 0, 0 }); });
			Done(r,0xFD,0,0);
		}
		else if (type==0x01)
		{
			int headers=BitConverter.ToInt32(message,0);
			// The batch runs in SQLite's dialect, not T-SQL, so SQLite-only functions such as
			// group_concat work here although SQL Server would reject them, and T-SQL that SQLite
			// lacks fails.
			Run(r,Encoding.Unicode.GetString(message,headers,message.Length - headers),new List<KeyValuePair<string,object>>());
		}
		else if (type==0x03)
		{
			BinaryReader m=new BinaryReader(new MemoryStream(message));
			m.ReadBytes(m.ReadInt32() - 4);
			if (m.ReadUInt16()!=0xFFFF || m.ReadUInt16()!=10)
				throw new NotSupportedException("The SQL Server stand-in keeps no stored procedures");
			m.ReadUInt16();
			List<KeyValuePair<string,object>> parameters=new List<KeyValuePair<string,object>>();
			while (m.BaseStream.Position<message.Length)
			{
				string name=Encoding.Unicode.GetString(m.ReadBytes(2 * m.ReadByte()));
				m.ReadByte();
				parameters.Add(new KeyValuePair<string,object>(name,Value(m)));
			}
			Run(r,(string)parameters[0].Value,parameters.GetRange(2,parameters.Count - 2));
			r.Write((byte)0x79);
			r.Write(0);
			Done(r,0xFE,0,0);
		}
		else
			throw new NotSupportedException("TDS message 0x" + type.ToString("X2") + " is not read here");
	}

	// a parameter's value: INTN or NVARCHAR (PLP when its max length is 0xFFFF)
	private static object Value(BinaryReader m)
	{
		byte type=m.ReadByte();
		if (type==0x26)
		{
			m.ReadByte();
			int length=m.ReadByte();
			if (length==4) return m.ReadInt32();
			if (length==8) return m.ReadInt64();
			if (length==0) return DBNull.Value;
		}
		else if (type==0xE7)
		{
			bool plp=m.ReadUInt16()==0xFFFF;
			m.ReadBytes(5);
			if (!plp)
			{
				int length=m.ReadUInt16();
				return length==0xFFFF ? (object)DBNull.Value : Encoding.Unicode.GetString(m.ReadBytes(length));
			}
			if (m.ReadUInt64()==ulong.MaxValue) return DBNull.Value;
			MemoryStream text=new MemoryStream();
			for (int length; (length=m.ReadInt32())!=0; )
				text.Write(m.ReadBytes(length),0,length);
			return Encoding.Unicode.GetString(text.ToArray());
		}
		throw new NotSupportedException("Parameter type 0x" + type.ToString("X2") + " is not read by the SQL Server stand-in");
	}

	private void Run(BinaryWriter r, string sql, List<KeyValuePair<string,object>> parameters)
	{
		List<object[]> rows=new List<object[]>();
		string[] names;
		int changed;
		lock (m_db)
		using (SqliteCommand command=new SqliteCommand(sql,m_db))
		{
			foreach (KeyValuePair<string,object> p in parameters)
				command.Parameters.AddWithValue(p.Key,p.Value);
			using (SqliteDataReader reader=command.ExecuteReader())
			{
				names=new string[reader.FieldCount];
				for (int i=0; i<names.Length; i++) names[i]=reader.GetName(i);
				while (reader.Read())
				{
					object[] row=new object[names.Length];
					reader.GetValues(row);
					rows.Add(row);
				}
				changed=reader.RecordsAffected;
			}
		}
		if (names.Length==0)
		{
			Done(r,0xFD,0x10,changed);
			return;
		}
		// each column's type is its first value's: INTN for integers, FLTN for reals, else NVARCHAR
		byte[] types=new byte[names.Length];
		r.Write((byte)0x81);
		r.Write((ushort)names.Length);
		for (int i=0; i<names.Length; i++)
		{
			object first=DBNull.Value;
			foreach (object[] row in rows)
				if (first is DBNull) first=row[i];
			// SQL Server describes each column by its own result type even when no rows come back,
			// while here a column with no non-null value is always sent as NVARCHAR.
			types[i]=first is int ? (byte)4 : first is long ? (byte)8 : first is double ? (byte)0x6D : (byte)0xE7;
			r.Write(0);
			r.Write((ushort)1);
			if (types[i]==0xE7) { r.Write((byte)0xE7); r.Write((ushort)8000); r.Write(collation); }
			else { r.Write(types[i]==0x6D ? (byte)0x6D : (byte)0x26); r.Write(types[i]==4 ? (byte)4 : (byte)8); }
			Name(r,names[i]);
		}
		foreach (object[] row in rows)
		{
			r.Write((byte)0xD1);
			for (int i=0; i<names.Length; i++)
			{
				object v=row[i];
				if (types[i]==0xE7)
				{
					byte[] text=v is DBNull ? null : Encoding.Unicode.GetBytes(Convert.ToString(v,CultureInfo.InvariantCulture));
					r.Write(text==null ? (ushort)0xFFFF : (ushort)text.Length);
					if (text!=null) r.Write(text);
				}
				else if (v is DBNull) r.Write((byte)0);
				else if (types[i]==4) { r.Write((byte)4); r.Write(Convert.ToInt32(v)); }
				else if (types[i]==8) { r.Write((byte)8); r.Write(Convert.ToInt64(v)); }
				else { r.Write((byte)8); r.Write(Convert.ToDouble(v)); }
			}
		}
		Done(r,0xFD,0x10,rows.Count);
	}

	private static void Error(BinaryWriter r, string message)
	{
		Token(r,0xAA,t =>
		{
			// Every failure goes out as error 50000, class 16, with the exception's text, where
			// SQL Server would send the failing statement's own error number and class.
			t.Write(50000);
			t.Write((byte)1);
			t.Write((byte)16);
			t.Write((ushort)message.Length);
			t.Write(Encoding.Unicode.GetBytes(message));
			Name(t,"SqlServer");
			Name(t,"");
			t.Write(1);
		});
		Done(r,0xFD,0x02,0);
	}

	private static void Token(BinaryWriter r, byte token, Action<BinaryWriter> body)
	{
		MemoryStream b=new MemoryStream();
		body(new BinaryWriter(b));
		r.Write(token);
		r.Write((ushort)b.Length);
		r.Write(b.ToArray());
	}

	private static void Name(BinaryWriter r, string name)
	{
		r.Write((byte)name.Length);
		r.Write(Encoding.Unicode.GetBytes(name));
	}

	private static void Done(BinaryWriter r, byte token, ushort status, long count)
	{
		r.Write(token);
		r.Write(status);
		r.Write((ushort)0);
		r.Write(count);
	}

	// a reply in packets of type 4 of at most 4096 bytes, status 1 on the last
	private static void Send(Stream client, byte[] reply)
	{
		int at=0;
		for (byte id=1; at<reply.Length || id==1; id++)
		{
			int n=Math.Min(4088,reply.Length - at);
			at+=n;
			client.Write(new byte[] { 4, (byte)(at==reply.Length ? 1 : 0), (byte)((n + 8)>>8), (byte)(n + 8), 0, 0, id, 0 },0,8);
			client.Write(reply,at - n,n);
		}
	}

	private static byte[] Read(Stream s, int n)
	{
		byte[] b=new byte[n];
		for (int i=0, k; i<n; i+=k)
			if ((k=s.Read(b,i,n - i))==0) throw new EndOfStreamException();
		return b;
	}
}
