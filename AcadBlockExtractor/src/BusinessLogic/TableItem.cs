/*
 * Represents one counted row: a tag name, a quantity, and the list of block property values.
 * PropAttsKey flattens those values into one string, so rows whose properties match in name, value
 * and order can be compared. A null or empty list yields an empty key. Any exception while
 * building the key is reported to ActivityHub and also yields an empty key.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace AcadBlockExtractor.BusinessLogic
{
    class TableItem
    {
        public string TagName { get; set; }
        public int Qty { get; set; }

        /// <summary>
        /// Builds a grouping key from each property as "_name:value" in list order, e.g.
        /// "_Len:10_Type:A". The same values in another order give a different key.
        /// </summary>
        public string PropAttsKey
        {
            get
            {
                string methodName = "";
                try
                {
                    methodName = System.Reflection.MethodBase.GetCurrentMethod().Name;
                }
                catch (System.Exception)
                {

                }
                string r;
                try
                {                    
                    {
                        // Null and empty both give "", so every item with no properties shares the
                        // same key.
                        if (PropAtts == null)
                        {
                            return string.Empty;
                        }
                        else if (PropAtts.Any() == false)
                        {
                            return string.Empty;
                        }
                        else
                        {
                            r = string.Empty;
                            foreach (var item in PropAtts)
                            {
                                r = r + "_";
                                r = r + item.PropName;
                                r = r + ":";
                                // A null TextValue concatenates as nothing, so a property Len with
                                // no value adds "_Len:".
                                r = r + item.TextValue;
                            }
                            return r;
                        }
                    }
                }
                catch (System.Exception ex)
                {
                    string msg = "Acad Tools: " + methodName + ": " + ex.Message;
                    ActivityHub.Instance.UpdateStatus(msg, true, false);
                }
                // Reached only after the catch has logged an exception.
                return string.Empty;
            }
        }

        public List<global::Models.MyObjects.BlockPropVal> PropAtts { get; set; } = new List<global::Models.MyObjects.BlockPropVal>();
    }
}
