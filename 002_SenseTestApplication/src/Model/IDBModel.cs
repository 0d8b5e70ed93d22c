/*
 * Describes a database model that raises DBActivated and DBUpdated events carrying DBArgs, exposes
 * an activation flag and an update state, holds the data context, keeps separate in-memory lists
 * for step count, activity, route and place items, and is set up through InitializeDB.
 */
using SenseTestApplication.DB;
using System;
using System.Collections.Generic;

namespace SenseTestApplication.Model
{
    public interface IDBModel
    {
        event EventHandler<DBArgs> DBActivated;
        event EventHandler<DBArgs> DBUpdated;

        bool IsDBActivated { get; set; }
        DBState DBUpdateState { get; set; }

        SenseDataContext SenseDataDB { get; set; }

        List<StepCountItem> StepCountItemInDB { get; set; }
        List<ActivityMonitorItem> ActivityItemsInDB { get; set; }
        List<RouteMonitorItem> RouteItemsInDB { get; set; }
        List<PlaceMonitorItem> PlaceItemsInDB { get; set; }

        void InitializeDB();
    }
}
