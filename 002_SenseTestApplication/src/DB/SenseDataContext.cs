using System.Data.Linq;

namespace SenseTestApplication.DB
{
    /// <summary>
    /// The local database of recorded movement, one table per data kind.
    /// </summary>
    public class SenseDataContext : DataContext
    {
        public Table<StepCountItem> StepCountItem;
        public Table<ActivityMonitorItem> ActivityItem;
        public Table<RouteMonitorItem> RouteItem;
        public Table<PlaceMonitorItem> PlaceMonitorItem;

        public SenseDataContext(string connectionString)
            : base(connectionString)
        {
        }
    }
}
