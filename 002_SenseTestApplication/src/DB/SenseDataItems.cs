/*
 * Maps the four row types behind SenseDataContext's tables for LINQ to SQL; each holds only an
 * integer primary key, which the database generates when a row is inserted.
 */
using System.Data.Linq.Mapping;

namespace SenseTestApplication.DB
{
    [Table]
    public class StepCountItem
    {
        [Column(IsPrimaryKey = true, IsDbGenerated = true)]
        public int Id { get; set; }
    }

    [Table]
    public class ActivityMonitorItem
    {
        [Column(IsPrimaryKey = true, IsDbGenerated = true)]
        public int Id { get; set; }
    }

    [Table]
    public class RouteMonitorItem
    {
        [Column(IsPrimaryKey = true, IsDbGenerated = true)]
        public int Id { get; set; }
    }

    [Table]
    public class PlaceMonitorItem
    {
        [Column(IsPrimaryKey = true, IsDbGenerated = true)]
        public int Id { get; set; }
    }
}
