/*
 * Holds one timed status entry with a title and a success flag, and exposes display text for the
 * time and the outcome.
 */
using System;

namespace AcadBlockExtractor.Models
{
    public class StatItem
    {
        public DateTime? Date { get; set; }
        public string DtText
        {
            get
            {
                if (Date == null)
                    return string.Empty;
                else
                {
                    // A time of 14:05:09.123 renders as "02:05:09.123 PM" followed by two spaces;
                    // the AM/PM text follows the current culture.
                    string rv = Date.Value.ToString("hh:mm:ss.fff tt  ");
                    return rv;
                }
            }
        }
        public string Title { get; set; }
        public bool Success { get; set; }
        public string SuccessText
        {
            get
            {
                var rv = this.Success ? "Success!" : "Failed.";
                return rv; 
            }
        }
    }
}
