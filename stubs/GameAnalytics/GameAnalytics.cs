// Stand-in for the GameAnalytics SDK: each event is printed as a line.
using System;
using System.Globalization;

namespace GameAnalyticsSDK
{
	public enum GAResourceFlowType { Source, Sink }

	public enum GAErrorSeverity { Warning, Error }

	/// <summary>
	/// Events are only printed, not sent; Google Play receipt and signature are ignored.
	/// </summary>
	public static class GameAnalytics
	{
		public static void NewResourceEvent(GAResourceFlowType flowType, string currency, float amount, string itemType, string itemId) =>
			Record("Resource " + flowType + " " + currency + " " + amount.ToString(CultureInfo.InvariantCulture) + " " + itemType + " " + itemId);

		public static void NewErrorEvent(GAErrorSeverity severity, string message) => Record("Error " + severity + " " + message);

		public static void NewBusinessEventGooglePlay(string currency, int amount, string itemType, string itemId, string cartType, string receipt, string signature) =>
			Record("Business " + currency + " " + amount + " " + itemType + " " + itemId + " " + cartType);

		static void Record(string line) => Console.WriteLine("[GameAnalytics] " + line);
	}
}
