using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.Assertions;

namespace Analytics
{
    /// <summary>
    /// Class containing the static API for sending data to Analytics.
    /// </summary>
    /// <remarks>
    /// <para>
    /// This API is based on the Unity API (<see cref="UnityEngine.Analytics.Analytics"/>), but this one
    /// is easier to use with the Event constraints.
    /// </para>
    /// <para>To learn more about Analytics API: https://unity3d.com/es/learn/tutorials/topics/analytics/getting-started-analytics-complete?playlist=59014 </para>
    /// </remarks>
    public static class AnalyticsAPI
    {
        /// <summary>
        /// Guards every call into UnityEngine.Analytics. SendEvent takes this lock and then
        /// eventPool, and GetEvent takes only eventPool, so the two locks are always taken in the
        /// same order.
        /// </summary>
        static object syncObject = new object();

        /// <summary>
        /// Sends a transaction through into Analytics.
        /// </summary>
        /// <param name="productId">The product id.</param>
        /// <param name="amount">The amount spent in local currency.</param>
        /// <param name="currency">The local currency in ISO 4217 (3-letter code).</param>
        /// <returns><c>true</c> if the event was sent, <c>false</c> otherwise.</returns>
        /// <remarks>Sending a transaction by using <see cref="Transaction(string, decimal, string, string, string)"/> is preferred.</remarks>
        public static bool Transaction(string productId, decimal amount, string currency)
        {
            // Passes null for the receipt and signature. The five-argument overload forwards them
            // unchanged.
            return Transaction(productId, amount, currency, null, null);
        }
        /// <summary>
        /// Sends a transaction through into Analytics.
        /// </summary>
        /// <param name="productId">The product id.</param>
        /// <param name="amount">The amount spent in local currency.</param>
        /// <param name="currency">The local currency in ISO 4217 (3-letter code).</param>
        /// <param name="receiptPurchaseData">The purchase receipt identification purchase token (Android) or receipt identification (iOS).</param>
        /// <param name="signature">The transaction signature.</param>
        /// <returns><c>true</c> if the event was sent, <c>false</c> otherwise.</returns>
        public static bool Transaction(string productId, decimal amount, string currency, string receiptPurchaseData, string signature)
        {
            lock (syncObject)
            {
                // The result is logged only in debug builds. Callers get just a bool, so any
                // non-Ok result reads as false.
                AnalyticsResult result = UnityEngine.Analytics.Analytics.Transaction(productId, amount, currency, receiptPurchaseData, signature);
                if (IsDebugBuild)
                    PrintResult(result, "Ignored transaction.");
                return result == AnalyticsResult.Ok;
            }
        }

        /// <summary>
        /// Sends an event through into Analytics.
        /// </summary>
        /// <param name="eventName">The event name.</param>
        /// <param name="eventData">The event data with parameters and values.</param>
        /// <returns><c>true</c> if the event was sent, <c>false</c> otherwise.</returns>
        public static bool SendEvent(string eventName, AnalyticsEventData eventData)
        {
            // A null event is neither sent nor pooled.
            if (eventData == null)
                return false;

            lock (syncObject)
            {
                // InternalData is the event's own dictionary, handed over as is and not copied.
                AnalyticsResult result = UnityEngine.Analytics.Analytics.CustomEvent(eventName, eventData.InternalData);
                if (IsDebugBuild)
                    PrintResult(result, "Ignored event: " + eventName);

                // The event goes back to the pool whatever the send result was. The caller must
                // not touch eventData after this call, because a later GetEvent may clear it and
                // hand it out again.
                lock (eventPool)
                    eventPool.Enqueue(eventData);

                return result == AnalyticsResult.Ok;
            }
        }

        /// <summary>
        /// Gets a recycled/new <see cref="AnalyticsEventData"/>-object.
        /// </summary>
        /// <returns>A recycled/new event data object.</returns>
        public static AnalyticsEventData GetEvent()
        {
            // Pooled events are cleared on the way out, so a recycled event never carries keys
            // from its previous send.
            lock(eventPool)
            {
                if(eventPool.Count > 0)
                {
                    AnalyticsEventData data = eventPool.Dequeue();
                    data.Clear();
                    return data;
                }
                else
                    return new AnalyticsEventData();
            }
        }

        /// <summary>
        /// This pool only ever receives events passed to SendEvent, and reuses them in FIFO order.
        /// It has no size cap.
        /// </summary>
        static Queue<AnalyticsEventData> eventPool = new Queue<AnalyticsEventData>();

        static bool IsDebugBuild { get { return Debug.isDebugBuild; } }

        public static void SetUserAge(int age)
        {
            // Only years are subtracted. With a current UTC year Y, age 7 gives Y - 7, whatever
            // the month. A negative age gives a future year and throws in SetUserBirthYear.
            int birthYear = System.DateTime.UtcNow.Year - age;
            SetUserBirthYear(birthYear);
        }

        public static void SetUserBirthYear(int birthYear)
        {
            // The accepted range runs from 1900 to the current UTC year, both inclusive. Anything
            // outside it throws before reaching Unity.
            if (birthYear > System.DateTime.UtcNow.Year)
                throw new System.ArgumentOutOfRangeException("birthYear");
            if (birthYear < 1900)
                throw new System.ArgumentOutOfRangeException("birthYear");

            UnityEngine.Analytics.Analytics.SetUserBirthYear(birthYear);
        }

        public static void SetUserGender(UserGenders gender)
        {
            // Other and any unlisted enum value are reported as Gender.Unknown.
            var uGender = Gender.Unknown;
            switch (gender)
            {
                case UserGenders.Male:
                    uGender = Gender.Male;
                    break;
                case UserGenders.Female:
                    uGender = Gender.Female;
                    break;
                case UserGenders.Other:
                    uGender = Gender.Unknown;
                    break;
            }

            UnityEngine.Analytics.Analytics.SetUserGender(uGender);
        }

        static void PrintResult(AnalyticsResult result, string extraText)
        {
            if(IsDebugBuild)
            {
                // Ok and any unlisted result print nothing.
                switch (result)
                {
                    case AnalyticsResult.AnalyticsDisabled:
                        Debug.Log("[ANALYTICS] Analytics has is disabled. " + extraText);
                        break;
                    case AnalyticsResult.NotInitialized:
                        Debug.Log("[ANALYTICS] Analytics has not yet been initialized. " + extraText);
                        break;
                    case AnalyticsResult.InvalidData:
                        Debug.Log("[ANALYTICS] Invalid data was passed. " + extraText);
                        break;
                    case AnalyticsResult.SizeLimitReached:
                        Debug.Log("[ANALYTICS] The data exceeded the size limit. " + extraText);
                        break;
                    case AnalyticsResult.TooManyItems:
                        Debug.Log("[ANALYTICS] A field was longer than permitted. " + extraText);
                        break;
                    case AnalyticsResult.TooManyRequests:
                        Debug.Log("[ANALYTICS] There are too many requests for Analytics right now. " + extraText);
                        break;
                    case AnalyticsResult.UnsupportedPlatform:
                        Debug.Log("[ANALYTICS] The current platform is unsupported. " + extraText);
                        break;
                    default:
                        break;
                }
            }
        }
    }
}
