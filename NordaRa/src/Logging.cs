/*
 * Writes method entry and exit trace messages to the NLog logger named "OA" while
 * ActivateMethodTrace is true.
 */
using NLog;
using System.Diagnostics;

namespace NordaRa
{
	public class Logging
	{
		private static readonly Logger Logger = LogManager.GetLogger("OA");

		public static bool ActivateMethodTrace = true;

		public static void TraceEnterMethods()
		{
			if (Logging.ActivateMethodTrace)
			{
				// Frame 1 is the calling method, so a call from Save logs
				// "NordaRa.Handler.Save.ENTER".
				var currentMethod = new System.Diagnostics.StackTrace().GetFrame(1).GetMethod();
				Logger.Trace(currentMethod.DeclaringType.ToString() + "." 
					+ currentMethod.Name + ".ENTER");
			}
		}

		public static void TraceLeaveMethods()
		{
			if (Logging.ActivateMethodTrace)
			{
				var currentMethod = new System.Diagnostics.StackTrace().GetFrame(1).GetMethod();
				Logger.Trace(currentMethod.DeclaringType.ToString() + "." 
					+ currentMethod.Name + ".EXIT");
			}
		}

	}
}
