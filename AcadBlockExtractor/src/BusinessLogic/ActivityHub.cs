/*
 * A single shared activity log that keeps status messages newest-first in an observable collection
 * for binding. Callers on any thread report through UpdateStatus or wipe the log through
 * ClearStatuses, and both post their list changes to the synchronization context captured when the
 * instance was first read. ActivityCount reads the current count but raises no change notification
 * of its own.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;

namespace AcadBlockExtractor.BusinessLogic
{
    public class ActivityHub : INotifyPropertyChanged
    {

        private readonly SynchronizationContext _syncContext;
        #region NotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion NotifyPropertyChanged

        #region lazyInstantiation
        /// <summary>
        /// Lazy&lt;T&gt; defaults to thread-safe initialization, so the private constructor runs
        /// once even when several threads first read Instance together.
        /// </summary>
        private static readonly Lazy<ActivityHub> lazy = new Lazy<ActivityHub>(() => new ActivityHub());
        private ActivityHub()
        {
            // Captures the context of whichever thread first reads Instance; with none, list
            // changes run at once on the reporting thread, one at a time, in the order reported.
            _syncContext = SynchronizationContext.Current ?? new InlineContext();
        }
        public static ActivityHub Instance { get { return lazy.Value; } }

        private class InlineContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state) { lock (this) d(state); }
        }

        #endregion lazyInstantiation


        #region activityItems

        private ObservableCollection<ActivityItem> _activityItems = new ObservableCollection<ActivityItem>();

        public ObservableCollection<ActivityItem> ActivityItems
        {
            get { return _activityItems; }
            set
            {
                // Assigning the same collection raises nothing. A different collection raises
                // PropertyChanged for ActivityItems only, not for ActivityCount.
                if (!ReferenceEquals(_activityItems, value))
                {
                    _activityItems = value;
                    OnPropertyChanged();
                }
            }
        }
        public int ActivityCount
        {
            get
            {
                return ActivityItems?.Count ?? 0;
            }
        }



        public class ActivityItem
        {
            public DateTime ActivityDt { get; internal set; }
            public string ActivityName { get; internal set; }
        }


        public void ClearStatuses()
        {
            string methodName = "";
            try
            {
                // The name only prefixes the error message below; if reflection fails, the prefix
                // ends with an empty name.
                methodName = MethodBase.GetCurrentMethod().Name;

            }
            catch (Exception)
            {

            }

            try
            {
                _syncContext.Post(_ =>
                {
                    ActivityItems.Clear();
                }, null);
            }
            catch (Exception ex)
            {
                // A failed post is logged as "Acad Tools: ClearStatuses: <message>" in uppercase,
                // through UpdateStatus on the same context.
                string baseMsg = "Acad Tools: " + methodName;

                string exString = baseMsg + ": " + ex.Message;
                Instance.UpdateStatus(exString, true, false);
            }

        }


        public void UpdateStatus(string stat, bool uppercase = false, bool endbreak = false)
        {
            //https://stackoverflow.com/questions/27508964/wpf-update-control-propertychanged

            ActivityItem item = new ActivityItem { ActivityDt = System.DateTime.Now, ActivityName = stat };
            if (uppercase)
            {
                // Null or empty text is left as is. Invariant casing keeps the result independent
                // of the current culture.
                if (!string.IsNullOrEmpty(item.ActivityName))
                {
                    item.ActivityName = item.ActivityName.ToUpperInvariant();
                }
            }
            // Invoke the ViewModel's property handler on the UI 
            // thread to ensure that the UI is properly updated.

            _syncContext.Post(_ =>
            {
                // The separator is appended after uppercasing, so the dashes follow the uppercased
                // text.
                if (endbreak)
                {
                    item.ActivityName += " -------------------------------------------------------------------------";
                }

                // Inserting at index 0 keeps the newest first: reporting A then B gives [B, A].
                ActivityItems.Insert(0, item);
            }, null);


        }
        #endregion activityItems
    }
}
