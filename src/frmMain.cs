/*
 * Builds the main window around one OPC server and wires it up in two stages. The constructor lays
 * out the event list and status label, and sends client reads, client writes and timer ticks to
 * CSimulate. Load then fills the namespace through CSlikUtil, and only if that succeeds does it
 * start the server and the tick timer.
 */
using System;
using System.Windows.Forms;
using NDI.SLIKDA.Interop;

namespace CSAdvancedServer
{
	/// <summary>
	/// Main window: holds the OPC server, steps its tags every second and lists its events.
	/// </summary>
	public class frmMain : Form
	{
		internal SLIKServer slikSvr = new SLIKServer();
		internal ListBox lstEvents = new ListBox();
		internal Label lblStatus = new Label();
		Timer tmrSimulate = new Timer();

		public frmMain()
		{
			Text = "CSAdvancedServer";
			lstEvents.Dock = DockStyle.Fill;
			lblStatus.Dock = DockStyle.Bottom;
			Controls.Add(lstEvents);
			Controls.Add(lblStatus);

			tmrSimulate.Interval = 1000;
			// Ticks only begin once Load has started the timer, so UpdateTags never runs before
			// the namespace exists.
			tmrSimulate.Tick += delegate { CSimulate.UpdateTags(slikSvr.SLIKTags); };
			slikSvr.OnRead += delegate(object Sender, SLIKReadEventArgs e)
			{
				// Result is passed by ref so the handler can replace the E_FAIL that every new
				// request starts with.
				CSimulate.ReadTags(e.Count, e.Tags, e.Errors, ref e.Result);
			};
			slikSvr.OnWrite += delegate(object Sender, SLIKWriteEventArgs e)
			{
				CSimulate.WriteTags(e.Count, e.Tags, e.Values, e.Qualities, e.Timestamps, e.Errors, ref e.Result);
			};
			Load += frmMain_Load;
		}

		void frmMain_Load(object sender, EventArgs e)
		{
			// On false, neither the server nor the timer starts, but the label below still shows
			// whatever status the server reports.
			if (CSlikUtil.InitNamespace(ref slikSvr, this))
			{
				slikSvr.StartServer();
				tmrSimulate.Start();
			}
			lblStatus.Text = CSlikUtil.ServerStatusToStr(slikSvr.ServerStatus);
		}

		public void ReportEvent(string sMessage, string sTitle)
		{
			// Each event becomes one list line made of the title, a colon and the message.
			lstEvents.Items.Add(sTitle + ": " + sMessage);
		}
	}
}
