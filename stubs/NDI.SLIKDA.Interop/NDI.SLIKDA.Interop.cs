// Stand-in for the OPC DA server control that the program imports as NDI.SLIKDA.Interop.
// It keeps the server's namespace of tags in memory and serves no COM or DCOM clients: a client
// is played by ClientRead, ClientWrite and by setting a tag's Active.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace NDI.SLIKDA.Interop
{
	public enum AccessPermissionEnum { apRead = 1, apReadWrite = 3 }

	public enum QualityBits { Good = 0xC0 }

	public enum ServerStatusEnum
	{
		serverstatusRunning = 1, serverstatusFailed = 2, serverstatusNoConfig = 3,
		serverstatusSuspended = 4, serverstatusTest = 5
	}

	public static class DefaultValues
	{
		/// <summary>
		/// Given to SetVQT as the value, keeps the tag's current value.
		/// </summary>
		public static readonly object SetVQT_Value = System.Reflection.Missing.Value;
		/// <summary>
		/// Given as a timestamp, stamps the tag with the current time.
		/// </summary>
		public static readonly DateTime SetVQT_Timestamp = DateTime.MinValue;
		public static readonly DateTime Add_InitialTimestamp = DateTime.MinValue;
		/// <summary>
		/// No access paths.
		/// </summary>
		public static readonly string Add_AccessPaths = null;
	}

	public interface ISLIKTag
	{
		string Name { get; }
		object Value { get; }
		short Quality { get; }
		DateTime Timestamp { get; }
		int AccessPermissions { get; }
		bool Active { get; set; }
		int DataType { get; }
		void SetVQT(object Value, short Quality, DateTime Timestamp);
	}

	public interface ISLIKTags
	{
		int Count { get; }
		ISLIKTag this[object Index] { get; }
		ISLIKTag Add(string Name, int AccessPermissions, object Value, short Quality, DateTime Timestamp,
			string AccessPaths);
	}

	public class SLIKTag : ISLIKTag
	{
		public string Name { get; internal set; }
		public object Value { get; private set; }
		public short Quality { get; private set; }
		public DateTime Timestamp { get; private set; }
		public int AccessPermissions { get; internal set; }
		/// <summary>
		/// False until a client subscribes to the tag.
		/// </summary>
		public bool Active { get; set; }
		public int DataType { get; private set; }

		public void SetVQT(object Value, short Quality, DateTime Timestamp)
		{
			if (Value != DefaultValues.SetVQT_Value)
			{
				DataType = (int)VariantType(Value);
				// A currency is stored as its decimal; DataType keeps VT_CY.
				this.Value = Value is CurrencyWrapper ? ((CurrencyWrapper)Value).WrappedObject : Value;
			}
			this.Quality = Quality;
			if (Timestamp == DefaultValues.SetVQT_Timestamp || Timestamp == DefaultValues.Add_InitialTimestamp)
				Timestamp = DateTime.Now;
			this.Timestamp = Timestamp;
		}

		/// <summary>
		/// The variant type that COM gives the value.
		/// </summary>
		static VarEnum VariantType(object Value)
		{
			if (Value is CurrencyWrapper)
				return VarEnum.VT_CY;

			switch (Convert.GetTypeCode(Value))
			{
				case TypeCode.Boolean:
					return VarEnum.VT_BOOL;
				case TypeCode.Byte:
					return VarEnum.VT_UI1;
				case TypeCode.Int16:
					return VarEnum.VT_I2;
				case TypeCode.Int32:
					return VarEnum.VT_I4;
				case TypeCode.Single:
					return VarEnum.VT_R4;
				case TypeCode.Double:
					return VarEnum.VT_R8;
				case TypeCode.DateTime:
					return VarEnum.VT_DATE;
				case TypeCode.String:
					return VarEnum.VT_BSTR;
				case TypeCode.Decimal:
					return VarEnum.VT_DECIMAL;
				default:
					throw new ArgumentException("No variant type for the value " + Value);
			}
		}
	}

	public class SLIKTags : ISLIKTags
	{
		List<ISLIKTag> m_Tags = new List<ISLIKTag>();

		public int Count
		{
			get { return m_Tags.Count; }
		}

		/// <summary>
		/// A tag by its position from 1 to Count, or by its name (null when no tag has that name).
		/// </summary>
		public ISLIKTag this[object Index]
		{
			get
			{
				if (Index is string)
					return m_Tags.Find(Tag => Tag.Name == (string)Index);
				return m_Tags[Convert.ToInt32(Index) - 1];
			}
		}

		public ISLIKTag Add(string Name, int AccessPermissions, object Value, short Quality, DateTime Timestamp,
			string AccessPaths)
		{
			if (this[Name] != null)
				throw new ArgumentException("The namespace already holds the tag " + Name);
			SLIKTag Tag = new SLIKTag { Name = Name, AccessPermissions = AccessPermissions };
			Tag.SetVQT(Value, Quality, Timestamp);
			m_Tags.Add(Tag);
			return Tag;
		}
	}

	public class SLIKReadEventArgs : EventArgs
	{
		public int Count;
		public ISLIKTag[] Tags;
		public int[] Errors;
		public int Result;
	}

	public class SLIKWriteEventArgs : SLIKReadEventArgs
	{
		public object[] Values;
		public short[] Qualities;
		public DateTime[] Timestamps;
	}

	public class SLIKServer
	{
		const int E_FAIL = unchecked((int)0x80004005);

		public ISLIKTags SLIKTags { get; } = new SLIKTags();
		public ServerStatusEnum ServerStatus { get; set; } = ServerStatusEnum.serverstatusNoConfig;
		public event EventHandler<SLIKReadEventArgs> OnRead;
		public event EventHandler<SLIKWriteEventArgs> OnWrite;

		public void StartServer()
		{
			ServerStatus = ServerStatusEnum.serverstatusRunning;
		}

		/// <summary>
		/// Plays a client's read of the tags and returns the answered request.
		/// </summary>
		public SLIKReadEventArgs ClientRead(params ISLIKTag[] Tags)
		{
			SLIKReadEventArgs e = NewRequest(new SLIKReadEventArgs(), Tags);
			OnRead?.Invoke(this, e);
			return e;
		}

		/// <summary>
		/// Plays a client's write of the values, qualities and timestamps to the tags and returns the
		/// answered request.
		/// </summary>
		public SLIKWriteEventArgs ClientWrite(ISLIKTag[] Tags, object[] Values, short[] Qualities,
			DateTime[] Timestamps)
		{
			SLIKWriteEventArgs e = NewRequest(new SLIKWriteEventArgs(), Tags);
			e.Values = Values;
			e.Qualities = Qualities;
			e.Timestamps = Timestamps;
			OnWrite?.Invoke(this, e);
			return e;
		}

		/// <summary>
		/// A request fails in every slot until a handler answers it.
		/// </summary>
		static T NewRequest<T>(T e, ISLIKTag[] Tags) where T : SLIKReadEventArgs
		{
			e.Count = Tags.Length;
			e.Tags = Tags;
			e.Errors = new int[Tags.Length];
			for (int i = 0; i < Tags.Length; ++i)
				e.Errors[i] = E_FAIL;
			e.Result = E_FAIL;
			return e;
		}
	}
}
