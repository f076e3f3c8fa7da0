/*
 * Checks the main window end to end. Each test builds and shows frmMain so that Load fills the
 * namespace and starts the server. It then drives the tags directly, through CSimulate.UpdateTags,
 * or through the server's ClientRead and ClientWrite. Finally it asserts values, qualities,
 * timestamps, per-slot errors and the status text.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using NDI.SLIKDA.Interop;
using Xunit;

namespace CSAdvancedServer.Tests
{
	/// <summary>
	/// Each test starts the main window as the program does and plays the OPC client through the
	/// stand-in server.
	/// </summary>
	public class frmMainTests
	{
		/// <summary>
		/// Every request slot holds this code until a handler answers it, so any slot still holding
		/// it marks a rejected item.
		/// </summary>
		const int E_FAIL = unchecked((int)0x80004005);
		/// <summary>
		/// Cast to short so it can be compared with ISLIKTag.Quality.
		/// </summary>
		const short nGood = (short)QualityBits.Good;

		static frmMain Start()
		{
			frmMain f = new frmMain();
			// Show raises Load, which runs InitNamespace, StartServer and the timer start; without
			// Show the namespace stays empty.
			f.Show();
			return f;
		}

		[Fact]
		public void StartFillsTheNamespaceAndRunsTheServer()
		{
			using (frmMain f = Start())
			{
				ISLIKTags Tags = f.slikSvr.SLIKTags;
				Assert.Equal("Running", f.lblStatus.Text);
				Assert.Empty(f.lstEvents.Items);
				// 180 equals 2 × 9 × 10: the src and trg prefixes, the nine type names used in the
				// update test, and tag01 to tag10.
				Assert.Equal(180, Tags.Count);
				Assert.Equal((int)AccessPermissionEnum.apRead, Tags["src.BOOL.tag01"].AccessPermissions);
				Assert.Equal((int)AccessPermissionEnum.apReadWrite, Tags["trg.BOOL.tag10"].AccessPermissions);
				Assert.Equal((short)3, Tags["src.I2.tag03"].Value);
				// The CY tag holds a plain decimal, but its DataType stays VT_CY because SetVQT
				// unwraps a CurrencyWrapper.
				Assert.Equal(2m, Tags["src.CY.tag02"].Value);
				Assert.Equal((int)VarEnum.VT_CY, Tags["src.CY.tag02"].DataType);
				Assert.Equal(DateTime.FromOADate(1), Tags["src.DATE.tag01"].Value);
			}
		}

		[Fact]
		public void NamespaceErrorIsReported()
		{
			using (frmMain f = Start())
			{
				SLIKServer slikSvr = f.slikSvr;
				// A second load fails because Add throws on the existing name src.BOOL.tag01, and
				// that tag's name reaches the single reported event.
				Assert.False(CSlikUtil.InitNamespace(ref slikSvr, f));
				string sEvent = Assert.Single(f.lstEvents.Items.Cast<string>());
				Assert.StartsWith("Namespace initialization error: ", sEvent);
				Assert.Contains("src.BOOL.tag01", sEvent);
			}
		}

		[Fact]
		public void UpdateStepsActiveSourceTagsOnly()
		{
			using (frmMain f = Start())
			{
				ISLIKTags Tags = f.slikSvr.SLIKTags;
				foreach (string sType in new[] { "BOOL", "UI1", "I2", "I4", "R4", "R8", "CY", "DATE", "BSTR" })
					Tags["src." + sType + ".tag02"].Active = true;
				// Only these tags are active; tag03 and the other tags stay inactive.
				Tags["trg.I4.tag02"].Active = true;
				// Quality 0 on an inactive tag shows what UpdateTags does to it: the tag keeps its
				// value 3, but its quality is expected back at Good.
				Tags["src.I4.tag03"].SetVQT(DefaultValues.SetVQT_Value, 0, DefaultValues.SetVQT_Timestamp);
				DateTime Before = DateTime.Now;

				CSimulate.UpdateTags(Tags);

				// The numeric tag02 values start at 2, so the expected results read 3 for UI1, 6
				// for I2, 11 for I4, 2.2 for R4, 2.4 for R8 and 3m for CY.
				Assert.Equal(false, Tags["src.BOOL.tag02"].Value);
				Assert.Equal((byte)3, Tags["src.UI1.tag02"].Value);
				Assert.Equal((short)6, Tags["src.I2.tag02"].Value);
				Assert.Equal(11, Tags["src.I4.tag02"].Value);
				// The float and double results are compared to 5 and 10 places because the stepped
				// values need not be exact in binary.
				Assert.Equal(2.2, (float)Tags["src.R4.tag02"].Value, 5);
				Assert.Equal(2.4, (double)Tags["src.R8.tag02"].Value, 10);
				Assert.Equal(3m, Tags["src.CY.tag02"].Value);
				Assert.Equal((int)VarEnum.VT_CY, Tags["src.CY.tag02"].DataType);
				// DATE and BSTR take the current time, so only a time range and a text prefix can
				// be checked.
				Assert.InRange((DateTime)Tags["src.DATE.tag02"].Value, Before, DateTime.Now);
				Assert.StartsWith("Current time is ", (string)Tags["src.BSTR.tag02"].Value);
				Assert.Equal(3, Tags["src.I4.tag03"].Value);
				Assert.Equal(nGood, Tags["src.I4.tag03"].Quality);
				// The active trg tag keeps its value, because only src tags are stepped.
				Assert.Equal(2, Tags["trg.I4.tag02"].Value);
			}
		}

		[Fact]
		public void UpdateWrapsValuesAtTheirLimits()
		{
			using (frmMain f = Start())
			{
				ISLIKTags Tags = f.slikSvr.SLIKTags;
				// Each case gives the tag name, the value set before the update, and the wrapped
				// value expected after it.
				object[][] Cases =
				{
					new object[] { "src.UI1.tag01", (byte)251, (byte)0 },
					new object[] { "src.I2.tag01", (short)10001, (short)-10000 },
					new object[] { "src.I4.tag01", 1000001, -1000000 },
					new object[] { "src.R4.tag01", -10f, (float)(-10f / 1.1 + 1) },
					new object[] { "src.R8.tag01", 2e50, -1e50 / 1.2 + 1 },
				};
				foreach (object[] Case in Cases)
				{
					Tags[Case[0]].Active = true;
					Tags[Case[0]].SetVQT(Case[1], nGood, DefaultValues.SetVQT_Timestamp);
				}

				CSimulate.UpdateTags(Tags);

				// The expected values are boxed in the tag's own type; for example, (byte)0 would
				// not equal an int 0.
				foreach (object[] Case in Cases)
					Assert.Equal(Case[2], Tags[Case[0]].Value);
			}
		}

		[Fact]
		public void ClientReadAnswersEveryTag()
		{
			using (frmMain f = Start())
			{
				ISLIKTags Tags = f.slikSvr.SLIKTags;
				// Both error slots and Result start as E_FAIL, and the read handler must set all
				// of them to 0.
				SLIKReadEventArgs e = f.slikSvr.ClientRead(Tags["src.I4.tag05"], Tags["trg.BSTR.tag07"]);
				Assert.Equal(new[] { 0, 0 }, e.Errors);
				Assert.Equal(0, e.Result);
				Assert.Equal(5, Tags["src.I4.tag05"].Value);
				Assert.Equal("7", Tags["trg.BSTR.tag07"].Value);
			}
		}

		[Fact]
		public void ClientWriteStoresValuesAndFailsOnlyTheBadSlot()
		{
			using (frmMain f = Start())
			{
				ISLIKTags Tags = f.slikSvr.SLIKTags;
				ISLIKTag[] Targets = { Tags["trg.I2.tag01"], Tags["trg.CY.tag01"], Tags["trg.R8.tag01"], Tags["trg.BSTR.tag01"] };
				// Quality 0 and an old timestamp let the test show that a write brings back Good
				// quality and the current time.
				Targets[0].SetVQT(DefaultValues.SetVQT_Value, 0, new DateTime(2000, 1, 1));
				DateTime Before = DateTime.Now;

				// Empty quality and timestamp arrays carry no client quality or time. The null in
				// slot three fails on its own, while Result stays 0.
				SLIKWriteEventArgs e = f.slikSvr.ClientWrite(Targets, new object[] { (short)-7, 12.5m, null, "written" },
					new short[0], new DateTime[0]);

				Assert.Equal(new[] { 0, 0, E_FAIL, 0 }, e.Errors);
				Assert.Equal(0, e.Result);
				Assert.Equal((short)-7, Targets[0].Value);
				Assert.Equal(nGood, Targets[0].Quality);
				Assert.InRange(Targets[0].Timestamp, Before, DateTime.Now);
				Assert.Equal(12.5m, Targets[1].Value);
				Assert.Equal((int)VarEnum.VT_CY, Targets[1].DataType);
				// The rejected slot leaves trg.R8.tag01 at its starting value.
				Assert.Equal(1.0, Targets[2].Value);
				Assert.Equal("written", Targets[3].Value);

				DateTime Stamp = new DateTime(2020, 5, 6, 7, 8, 9);
				// When the client supplies its own quality and timestamp, they are stored as
				// given.
				f.slikSvr.ClientWrite(new[] { Targets[0] }, new object[] { (short)8 }, new short[] { 0x40 }, new[] { Stamp });
				Assert.Equal((short)0x40, Targets[0].Quality);
				Assert.Equal(Stamp, Targets[0].Timestamp);
			}
		}

		[Fact]
		public void ServerStatusToStrNamesEveryStatus()
		{
			Assert.Equal("Running", CSlikUtil.ServerStatusToStr(ServerStatusEnum.serverstatusRunning));
			Assert.Equal("Failed", CSlikUtil.ServerStatusToStr(ServerStatusEnum.serverstatusFailed));
			Assert.Equal("No Configuration", CSlikUtil.ServerStatusToStr(ServerStatusEnum.serverstatusNoConfig));
			Assert.Equal("Suspended", CSlikUtil.ServerStatusToStr(ServerStatusEnum.serverstatusSuspended));
			Assert.Equal("Test", CSlikUtil.ServerStatusToStr(ServerStatusEnum.serverstatusTest));
			// A number outside the enum yields the fallback text.
			Assert.Equal("UNKNOWN!", CSlikUtil.ServerStatusToStr((ServerStatusEnum)99));
		}
	}
}
