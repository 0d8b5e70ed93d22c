using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Data.Linq;
using SenseTestApplication.DB;

namespace SenseTestApplication.Model
{
    /// <summary>
    /// Loads the stored movement tables on a background worker and reports state changes through
    /// DBActivated and DBUpdated.
    /// </summary>
    public class DBModel : IDBModel
    {
        private bool _dbInitDone;
        private bool _IsDBActivated;
        private DBState _DBUpdateState;

        private BackgroundWorker backgroundWorker;

        /// <summary>
        /// Event triggered when DB information is available.
        /// </summary>
        public event EventHandler<DBArgs> DBActivated;

        /// <summary>
        /// Event triggered when DB update is ongoing.
        /// </summary>
        public event EventHandler<DBArgs> DBUpdated;

        /// <summary>
        /// The constructor to initialize the fields.
        /// </summary>
        public DBModel()
        {
            _dbInitDone = false;
            _IsDBActivated = false;
            // Starts in Activating; the value only changes when something assigns DBUpdateState.
            _DBUpdateState = DBState.Activating;
        }

        /// <summary>
        /// Checks if DB is activated or not.
        /// </summary>
        public bool IsDBActivated
        {
            get
            {
                return _IsDBActivated;
            }

            set
            {
                _IsDBActivated = value;
                // The event fires only when there is a subscriber and the new value is true;
                // setting false raises nothing.
                if (DBActivated != null)
                {
                    if (value == true)
                    {
                        DBActivated(this, new DBArgs { State = DBState.Activated });
                    }
                }
            }
        }

        /// <summary>
        /// Checks if DB is updated or not.
        /// </summary>
        public DBState DBUpdateState
        {
            get
            {
                return _DBUpdateState;
            }

            set
            {
                _DBUpdateState = value;
                // Raised on every assignment, even when the state is unchanged.
                if (DBUpdated != null)
                {
                    DBUpdated(this, new DBArgs { State = value });
                }
            }
        }

        /// <summary>
        /// Assigns a value to the DB context class for data manipulation.
        /// </summary>
        public SenseDataContext SenseDataDB { get; set; }

        /// <summary>
        /// Used to insert step count items to the database.
        /// </summary>
        public List<StepCountItem> StepCountItemInDB { get; set; }

        /// <summary>
        /// Used to insert activity items to the database.
        /// </summary>
        public List<ActivityMonitorItem> ActivityItemsInDB { get; set; }

        /// <summary>
        /// Used to insert route items to the database.
        /// </summary>
        public List<RouteMonitorItem> RouteItemsInDB { get; set; }

        /// <summary>
        /// Used to insert place items to the database.
        /// </summary>
        public List<PlaceMonitorItem> PlaceItemsInDB { get; set; }

        /// <summary>
        /// Used to initiate DB activate call and to get the database ready to use if things go fine.
        /// </summary>
        public void InitializeDB()
        {
            // _dbInitDone turns true only when a run completes, so calls made while a run is in
            // progress each start another worker.
            if (!_dbInitDone)
            {
                // Creates a new worker each time, so handlers are never attached twice to one
                // worker.
                SetBackgroundOperationProperty();
                backgroundWorker.RunWorkerAsync();
            }
        }

        /// <summary>
        /// Runs on a background thread, so the lists and SenseDataDB are filled off the UI thread.
        /// </summary>
        private void OnActivateDB(object sender, DoWorkEventArgs e)
        {
            try
            {
                /// Create our context for DB communication and create connection with desired Source path and verify that this Source has that .sdf database already?
                SenseDataDB = new SenseDataContext("Data Source=isostore:/SenseAppDB.sdf");

                ///Check if database exists in that IsolatedStorage.
                if (!SenseDataDB.DatabaseExists())
                {
                    SenseDataDB.CreateDatabase();
                }
                QueryDB();
            }
            catch (Exception e1)
            {
                // Rethrown, so OnDBActivateComplete sees the failure in e.Error.
                throw;
            }
        }

        /// <summary>
        /// Each list is replaced with a fresh copy of its table, not appended to.
        /// </summary>
        private void QueryDB()
        {
            /// Select all the items from the database and Cast them to their actual types
            /// or else actual data types will be hidden and you will get InvalidCastException
            /// later when you try to typecast using : (StepCountItem)items later on in code!
  
            var stepItems = from StepCountItem stepItem in SenseDataDB.StepCountItem select stepItem;
            StepCountItemInDB = new List<StepCountItem>(stepItems);

            var activityItems = from ActivityMonitorItem activityItem in SenseDataDB.ActivityItem select activityItem;
            ActivityItemsInDB = new List<ActivityMonitorItem>(activityItems);

            var routeItems = from RouteMonitorItem routeItem in SenseDataDB.RouteItem select routeItem;
            RouteItemsInDB = new List<RouteMonitorItem>(routeItems);

            var placeItems = from PlaceMonitorItem placeItem in SenseDataDB.PlaceMonitorItem select placeItem;
            PlaceItemsInDB = new List<PlaceMonitorItem>(placeItems);

            // Sets the field, not the property, so DBActivated is not raised from here but from
            // OnDBActivateComplete.
            _IsDBActivated = true;
        }

        /// <summary>
        /// BackgroundWorker raises this on the thread that called RunWorkerAsync when that thread
        /// has a synchronization context.
        /// </summary>
        private void OnDBActivateComplete(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                return;
            }
            _dbInitDone = true;
            IsDBActivated = true;
        }
        private void SetBackgroundOperationProperty()
        {
            backgroundWorker = new BackgroundWorker();
            backgroundWorker.WorkerSupportsCancellation = true;
            backgroundWorker.DoWork += OnActivateDB;
            backgroundWorker.RunWorkerCompleted += OnDBActivateComplete;
        }
    }
}
