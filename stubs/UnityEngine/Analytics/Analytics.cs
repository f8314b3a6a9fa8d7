// Stand-in for Unity Analytics (UnityEngine.Analytics): nothing is sent; each event is written as a log line and answered Ok.
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace UnityEngine.Analytics
{
    public enum AnalyticsResult { Ok, NotInitialized, AnalyticsDisabled, TooManyItems, SizeLimitReached, TooManyRequests, InvalidData, UnsupportedPlatform }

    public enum Gender { Male, Female, Unknown }

    public static class Analytics
    {
        static AnalyticsResult Log(string message)
        {
            Debug.Log("[Analytics] " + message);
            return AnalyticsResult.Ok;
        }

        public static AnalyticsResult CustomEvent(string customEventName) { return Log("CustomEvent " + customEventName); }

        public static AnalyticsResult CustomEvent(string customEventName, IDictionary<string, object> eventData)
        {
            if (eventData == null)
                return CustomEvent(customEventName);
            string data = string.Join(", ", eventData.Select(kv => kv.Key + "=" + string.Format(CultureInfo.InvariantCulture, "{0}", kv.Value)));
            return Log("CustomEvent " + customEventName + " {" + data + "}");
        }

        public static AnalyticsResult Transaction(string productId, decimal amount, string currency, string receiptPurchaseData, string signature)
        {
            // The signature is ignored and the receipt only marks the log line; Unity passes both
            // on to validate the purchase.
            return Log("Transaction " + productId + " " + amount.ToString(CultureInfo.InvariantCulture) + " " + currency + (receiptPurchaseData != null ? " (receipt)" : ""));
        }

        public static AnalyticsResult SetUserBirthYear(int birthYear) { return Log("SetUserBirthYear " + birthYear); }
        public static AnalyticsResult SetUserGender(Gender gender) { return Log("SetUserGender " + gender); }
    }
}
