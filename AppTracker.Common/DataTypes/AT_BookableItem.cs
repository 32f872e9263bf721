using System;
using System.Collections.Generic;

namespace AppTracker.Common.DataTypes
{
    /// <summary>A bed, room or other thing that bookings are made on.</summary>
    public class AT_BookableItem
    {
        public string BookableID;
        public string BookingType;
        public int ItemType;
        public string Description;
        public string UserID;
        public bool Deleted;
        public AT_ObjectConfig Config;

        public AT_BookableItem()
        {
            Config = new AT_ObjectConfig(() => BookableID);
        }
    }

    public class BookableItemConfig
    {
        public List<HolidayItem> HolidayConfig = new List<HolidayItem>();
        public string Notes;
    }

    public class HolidayItem
    {
        public DateTime StartDate;
        public DateTime EndDate;
        public string Description;
    }

    /// <summary>The timer a bookable item is switched by, and its use counter against the service (e.g. tube) lifespan.</summary>
    public class BookableItemTimerConfig
    {
        public string TimerId;
        public double Counter;
        public double LastService;
        public double ServiceLifespan;
        public double NewServiceWarningLimit;
    }
}
