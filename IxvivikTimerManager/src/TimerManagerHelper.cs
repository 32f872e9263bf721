/*
 * Holds two process-wide Hashtables: the active timers, and their remaining seconds stored as
 * "run,delay,cool" strings. Both fields start null, and the add and remove helpers return false
 * until something assigns the tables. Each table has its own lock for adds and removes. The copy
 * helpers return clones so that callers can enumerate without holding a lock, but reads through
 * the fields themselves are not locked.
 */
using System.Collections;
using log4net;

namespace Ixvivik.TimerManager
{
  internal class TimerManagerHelper
  {
      internal static object ACTIVE_TIMER_LIST_LOCK = new object();
      internal static object ACTIVE_TIMER_TIMES_LOCK = new object();

      internal static Hashtable ActiveTimerList = null;
      internal static Hashtable ActiveTimerTimes = null;

      internal static Hashtable GetActiveTimerListCopy()
      {
          if (ActiveTimerList != null)
              return (Hashtable)ActiveTimerList.Clone();
          return null;
      }

      internal static Hashtable GetActiveTimerTimesCopy()
      {
          if (ActiveTimerTimes != null)
              return (Hashtable)ActiveTimerTimes.Clone();
          return null;
      }

      /// <summary>
      /// Returns false only when the table is null. A duplicate key makes Hashtable.Add throw,
      /// which is why callers remove an entry before re-adding it.
      /// </summary>
      internal static bool AddToActiveTimerList(object key, object value)
      {
          lock (ACTIVE_TIMER_LIST_LOCK)
          {
              if (ActiveTimerList != null)
              {
                  ActiveTimerList.Add(key, value);
                  return true;
              }
              return false;
          }
      }

      internal static bool AddToActiveTimerTimes(object key, object value)
      {
          lock (ACTIVE_TIMER_TIMES_LOCK)
          {
              if (ActiveTimerTimes != null)
              {
                  ActiveTimerTimes.Add(key, value);
                  return true;
              }
              return false;
          }
      }

      internal static bool RemoveFromActiveTimerList(object key)
      {
          lock (ACTIVE_TIMER_LIST_LOCK)
          {
              if (ActiveTimerList != null && ActiveTimerList.ContainsKey(key))
              {
                  ActiveTimerList.Remove(key);
                  return true;
              }
              return false;
          }
      }

      /// <summary>
      /// Returns false when the table is null or the key is absent, rather than throwing, so
      /// callers can remove an entry without checking for it first.
      /// </summary>
      internal static bool RemoveFromActiveTimerTimes(object key)
      {
          lock (ACTIVE_TIMER_TIMES_LOCK)
          {
              if (ActiveTimerTimes != null && ActiveTimerTimes.ContainsKey(key))
              {
                  ActiveTimerTimes.Remove(key);
                  return true;
              }
              return false;
          }
      }
  }
}
