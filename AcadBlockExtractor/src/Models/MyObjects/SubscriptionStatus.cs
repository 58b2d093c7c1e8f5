/*
 * Carries a subscription check result: the valid flag picks the fixed status text, shown alongside
 * a message and the subscription id.
 */
using AcadBlockExtractor.BusinessLogic;

namespace AcadBlockExtractor.Models.MyObjects
{
    internal class SubscriptionStatus
    {
        public bool valid { get; set; }
        public string status { get { if (valid) { return "Valid subscription."; } else { return "Invalid subscription"; } } }
        public string message { get; set; }
        public string subscription_id { get; internal set; }
    }
}
