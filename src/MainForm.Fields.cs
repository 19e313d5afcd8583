/*
 * Declares static state shared by every MainForm instance, plus delegate types for
 * streaming-status, debug-print and trade-ticket quote handlers.
 */
using System.Collections.Generic;
using System.Windows.Forms;

using WealthLab;
using WealthLabPro;

namespace WealthLabPro
{
	public partial class MainForm : Form, IItemTracker<ChartForm>, IItemTracker<QuotesForm>, IConnectionStatus, INotifier
	{
		private static bool _firstWindow = true;
		private static int _mainFormCount = 0;
		private static bool _hardExit = false;
		/// <summary>
		/// Static, so all MainForm instances share this one list.
		/// </summary>
		private static List<MainForm> _mainForms = new List<MainForm>();

		/// <summary>
		/// Built once during type initialization, with MainForm.Tampered passed to the
		/// TamperDetection constructor.
		/// </summary>
		private static TamperDetection _tamperDetection = new TamperDetection(MainForm.Tampered);
		private delegate void PrintDebugCallback(string message);
		private static int _temperFi = 0;
		private static int _shutDown = 0;
		private delegate void StreamingConnectedCallback(bool reconnect);
		private delegate void StreamingDisconnectedCallback();
		private delegate void StreamingStatusCallback(ConnStatus status, int statusCode, string message);
		private delegate void UpdateTradeTicketQuoteCallback(Quote quote);
	}
}
