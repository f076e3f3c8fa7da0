/*
 * Sets up the server's tag namespace and holds shared constants. InitNamespace adds ten tags for
 * each of nine data types, twice: once as a read-only group prefixed src and once as a read/write
 * group prefixed trg. Each tag starts from a value derived from its index. A failure is passed to
 * the form's ReportEvent and signalled by a false return, and tags already added are not removed
 * here. ServerStatusToStr turns a server status into display text.
 */
using System;
using System.Runtime.InteropServices;
using NDI.SLIKDA.Interop;

namespace CSAdvancedServer
{
	public class CSlikUtil
	{
		/// <summary>
		/// Allowed range for the statistics sample period, 100 to 60000.
		/// </summary>
		public const int c_nMinStatSamplePeriod = 100;
		public const int c_nMaxStatSamplePeriod = 60000;
		/// <summary>
		/// Allowed range for a group's minimum update period, 10 to 60000. InitNamespace also uses
		/// the lower bound as the number of tags per type.
		/// </summary>
		public const int c_nMinGroupMinUpdatePeriod = 10;
		public const int c_nMaxGroupMinUpdatePeriod = 60000;

		/// <summary>
		/// Statistic indexes 0 to 6, each matching by name a string key below, for example
		/// c_nStatReads and NUM_READS_PER_PD.
		/// </summary>
		public const short c_nStatSamplePeriod = 0;
		public const short c_nStatClients = 1;
		public const short c_nStatGroups = 2;
		public const short c_nStatItems = 3;
		public const short c_nStatReads = 4;
		public const short c_nStatWrites = 5;
		public const short c_nStatChanges = 6;

		public const string c_sStatSamplePeriod = "SAMPLE_PERIOD";
		public const string c_sStatClients = "NUM_CLIENTS";
		public const string c_sStatGroups = "NUM_GROUPS";
		public const string c_sStatItems = "NUM_ITEMS";
		public const string c_sStatReads = "NUM_READS_PER_PD";
		public const string c_sStatWrites = "NUM_WRITES_PER_PD";
		public const string c_sStatChanges = "NUM_CHG_PER_PD";

		public static bool InitNamespace(ref SLIKServer slikSvr, frmMain f)
		{
			try
			{
				//fill the server's namespace with read-only source tags and read/write target tags
				{
					ISLIKTags Tags = slikSvr.SLIKTags;
					short nAccessibility = (short)AccessPermissionEnum.apRead;

					// The bound is c_nMinGroupMinUpdatePeriod, which is 10, so i runs from 1 to 10
					// and the "00" format yields names tag01 to tag10. Changing that constant
					// changes the tag count.
					for (short i = 1; i <= c_nMinGroupMinUpdatePeriod; ++i)
					{
						// Each initial value comes from i. For i = 3, the UI1, I2, I4, R4 and R8
						// tags hold 3, BSTR holds "3", DATE holds the OLE Automation date 3 and CY
						// holds currency 3. BOOL always starts true.
						Tags.Add("src.BOOL.tag" + i.ToString("00"), nAccessibility, true,
							(Int16)QualityBits.Good, DefaultValues.Add_InitialTimestamp, DefaultValues.Add_AccessPaths);
						Tags.Add("src.UI1.tag" + i.ToString("00"), nAccessibility, (byte)i, (Int16)QualityBits.Good,
							DefaultValues.Add_InitialTimestamp, DefaultValues.Add_AccessPaths);
						Tags.Add("src.I2.tag" + i.ToString("00"), nAccessibility, i, (Int16)QualityBits.Good,
							DefaultValues.Add_InitialTimestamp, DefaultValues.Add_AccessPaths);
						Tags.Add("src.I4.tag" + i.ToString("00"), nAccessibility, (int)i, (Int16)QualityBits.Good,
							DefaultValues.Add_InitialTimestamp, DefaultValues.Add_AccessPaths);
						Tags.Add("src.R4.tag" + i.ToString("00"), nAccessibility, (float)i, (Int16)QualityBits.Good,
							DefaultValues.Add_InitialTimestamp, DefaultValues.Add_AccessPaths);
						Tags.Add("src.R8.tag" + i.ToString("00"), nAccessibility, (double)i, (Int16)QualityBits.Good,
							DefaultValues.Add_InitialTimestamp, DefaultValues.Add_AccessPaths);
						Tags.Add("src.BSTR.tag" + i.ToString("00"), nAccessibility, i + "", (Int16)QualityBits.Good,
							DefaultValues.Add_InitialTimestamp, DefaultValues.Add_AccessPaths);
						Tags.Add("src.DATE.tag" + i.ToString("00"), nAccessibility, DateTime.FromOADate(i),
							(Int16)QualityBits.Good, DefaultValues.Add_InitialTimestamp, DefaultValues.Add_AccessPaths);
						// CurrencyWrapper makes the decimal marshal as a currency value rather
						// than a plain decimal.
						Tags.Add("src.CY.tag" + i.ToString("00"), nAccessibility, new CurrencyWrapper((decimal)i),
							(Int16)QualityBits.Good, DefaultValues.Add_InitialTimestamp, DefaultValues.Add_AccessPaths);
					}

					// Target tags get the same names and initial values under trg with read/write
					// access. UpdateTags does not step them, because it steps only tags whose
					// permission is exactly apRead.
					nAccessibility = (short)AccessPermissionEnum.apReadWrite;

					for (short i = 1; i <= c_nMinGroupMinUpdatePeriod; ++i)
					{
						Tags.Add("trg.BOOL.tag" + i.ToString("00"), nAccessibility, true,
							(Int16)QualityBits.Good, DefaultValues.Add_InitialTimestamp, DefaultValues.Add_AccessPaths);
						Tags.Add("trg.UI1.tag" + i.ToString("00"), nAccessibility, (byte)i, (Int16)QualityBits.Good,
							DefaultValues.Add_InitialTimestamp, DefaultValues.Add_AccessPaths);
						Tags.Add("trg.I2.tag" + i.ToString("00"), nAccessibility, i, (Int16)QualityBits.Good,
							DefaultValues.Add_InitialTimestamp, DefaultValues.Add_AccessPaths);
						Tags.Add("trg.I4.tag" + i.ToString("00"), nAccessibility, (int)i, (Int16)QualityBits.Good,
							DefaultValues.Add_InitialTimestamp, DefaultValues.Add_AccessPaths);
						Tags.Add("trg.R4.tag" + i.ToString("00"), nAccessibility, (Single)i, (Int16)QualityBits.Good,
							DefaultValues.Add_InitialTimestamp, DefaultValues.Add_AccessPaths);
						Tags.Add("trg.R8.tag" + i.ToString("00"), nAccessibility, (double)i, (Int16)QualityBits.Good,
							DefaultValues.Add_InitialTimestamp, DefaultValues.Add_AccessPaths);
						Tags.Add("trg.BSTR.tag" + i.ToString("00"), nAccessibility, i + "", (Int16)QualityBits.Good,
							DefaultValues.Add_InitialTimestamp, DefaultValues.Add_AccessPaths);
						Tags.Add("trg.DATE.tag" + i.ToString("00"), nAccessibility, DateTime.FromOADate(i),
							(Int16)QualityBits.Good, DefaultValues.Add_InitialTimestamp, DefaultValues.Add_AccessPaths);
						Tags.Add("trg.CY.tag" + i.ToString("00"), nAccessibility, new CurrencyWrapper((decimal)i),
							(Int16)QualityBits.Good, DefaultValues.Add_InitialTimestamp, DefaultValues.Add_AccessPaths);
					}
				}

				return true;
			}
			catch (System.Exception Ex)
			{
				// Passes the exception message and a fixed description to the form's ReportEvent.
				// Callers learn of the failure only through the false return.
				f.ReportEvent(Ex.Message, "Namespace initialization error");
				return false;
			}
		}

		public static string ServerStatusToStr(ServerStatusEnum nStatus)
		{
			// Each known status gets a readable label, and any other value yields "UNKNOWN!".
			switch (nStatus)
			{
			case ServerStatusEnum.serverstatusFailed:
				return "Failed";
			case ServerStatusEnum.serverstatusNoConfig:
				return "No Configuration";
			case ServerStatusEnum.serverstatusRunning:
				return "Running";
			case ServerStatusEnum.serverstatusSuspended:
				return "Suspended";
			case ServerStatusEnum.serverstatusTest:
				return "Test";
			default:
				return "UNKNOWN!";
			}
		}
	}
}
