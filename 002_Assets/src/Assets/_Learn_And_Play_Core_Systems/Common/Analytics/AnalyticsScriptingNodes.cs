/*
 * Exposes Analytics sending as two CalmScript action nodes: one builds an event from parallel key
 * and value arrays and sends it through AnalyticsAPI.SendEvent, the other forwards its port values
 * to AnalyticsAPI.Transaction. Both write the boolean outcome to their result port and then call
 * SetAsDone.
 */
using CalmScript;
using UnityEngine.Assertions;

namespace Analytics.ScriptingNodes
{
    /// <summary>
    /// Action that sends an event through Analytics.
    /// </summary>
    /// <remarks>
    /// <para>Sending more than 10 event per minute is unsupported and can flood the analytics.</para>
    /// <para> The limitations can be read in https://docs.unity3d.com/Manual/UnityAnalyticsCloudServices.html#LimitationsAndDataRetention </para>
    /// </remarks>
    [ScriptNode("Actions/Analytics/Analytics Send Event", "Sends an event through into the Analytics.",
       UnityDocsFunction = "Analytics.Analytics.CustomEvent")]
    public sealed class AnalyticsSendEventScriptAction : ScriptAction
    {
        [ScriptPort("eventName", "The event name.")]
        InputPort<string> eventName = new InputPort<string>();

        [ScriptPort("parameterKeys", "The parameter keys.")]
        ArrayInputPort<string> parameterKeys = new ArrayInputPort<string>();
        [ScriptPort("parameterValues", "The parameter values. Must be the same count of items as the keys.")]
        ArrayInputPort<object> parameterValues = new ArrayInputPort<object>();

        [ScriptPort("result", "If successful.")]
        OutputPort<bool> result = new OutputPort<bool>();

        protected override void OnExecuted()
        {
            var keys = parameterKeys.GetValue();
            var values = parameterValues.GetValue();

            // Missing arrays or a length mismatch, for example three keys and two values, report
            // false without sending and without taking an event from the pool.
            if(keys != null && values != null && values.Length == keys.Length)
            {
                // The event comes already cleared from AnalyticsAPI's pool, and SendEvent returns
                // it to that pool afterwards.
                var eventData = AnalyticsAPI.GetEvent();

                //Parse it to the AnalyticsEventData.
                for (int i = 0; i < keys.Length; ++i)
                {
                    string key = keys[i];
                    object value = values[i];

                    // An empty key or null value only logs an error and skips that pair; the other
                    // pairs are still added and the event is still sent.
                    if(string.IsNullOrEmpty(key) == false && value != null)
                    {
                        // Only boxed int, float, bool and string match; a boxed double or long
                        // falls to the unsupported branch. A repeated key makes
                        // AnalyticsEventData.Add throw.
                        if (value is int)
                            eventData.Add(key, (int)value);
                        else if (value is float)
                            eventData.Add(key, (float)value);
                        else if (value is bool)
                            eventData.Add(key, (bool)value);
                        else if (value is string)
                            eventData.Add(key, value as string);
                        else
                        {
                            LogError("Unsupported parameter value at index[" + i + "]: " + value.GetType().FullName);
                        }
                    }
                    else
                    {
                        LogError("The key and/or value has not set to a proper value.");
                    }
                }

                //Send it away.
                result.Value = AnalyticsAPI.SendEvent(eventName, eventData);
            }
            else
            {
                result.Value = false;
            }

            // Reached on every path, so the node finishes even when nothing was sent.
            SetAsDone();
        }
    }

    /// <summary>
    /// Action that sends a transaction through Analytics.
    /// </summary>
    [ScriptNode("Actions/Analytics/Analytics Transaction", "Sends a transaction through into the Analytics.",
       UnityDocsFunction = "Analytics.Analytics.Transaction")]
    public sealed class AnalyticsTransactionScriptAction : ScriptAction
    {
        [ScriptPort("productId", "The product id.")]
        InputPort<string> productId = new InputPort<string>();

        [ScriptPort("amount", "The transaction amount.")]
        InputPort<decimal> amount = new InputPort<decimal>();

        [ScriptPort("currency", "The currency.")]
        InputPort<string> currency = new InputPort<string>();

        /// <summary>
        /// Receipt data and signature may be left empty, matching the three-argument AnalyticsAPI
        /// overload that passes null for both.
        /// </summary>
        [AllowNull]
        [ScriptPort("receiptPurchaseData", "The recepit purchase data.")]
        InputPort<string> receiptPurchaseData = new InputPort<string>();

        [AllowNull]
        [ScriptPort("signature", "The transaction signature.")]
        InputPort<string> signature = new InputPort<string>();

        [ScriptPort("result", "If successful.")]
        OutputPort<bool> result = new OutputPort<bool>();

        protected override void OnExecuted()
        {
            // Result is true only when Unity returned AnalyticsResult.Ok, per
            // AnalyticsAPI.Transaction.
            result.Value = AnalyticsAPI.Transaction(productId, amount, currency, receiptPurchaseData, signature);
            SetAsDone();
        }
    }
}
