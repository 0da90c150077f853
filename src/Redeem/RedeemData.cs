/*
 * Describes one redeem code and derives its state from the server clock in UserDataStorage: before
 * its window it is coming, inside the window it is actual, and after it is fired. Collection is
 * checked against the codes already sent, and codes limited to days of the week never report as
 * collected.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using ObscuredString = CodeStage.AntiCheat.ObscuredTypes.ObscuredString;

namespace Redeem
{
    public class RedeemData
    {
        public string code;
        public DateTime startTime;
        public DateTime endTime;
        public VisualPosition position;
        public OriginType origin;
        public LevelReward reward;
        public List<int> WorkingDaysOfWeek;
        public bool isUnique;
        public bool isActual
        {
            get
            {
                // Both bounds are exclusive, so at exactly startTime or endTime a code is not
                // actual, and it is also neither coming nor fired.
                return startTime < UserDataStorage.serverNowTime && endTime > UserDataStorage.serverNowTime;
            }
        }
        public bool isComing
        {
            get
            {
                return startTime > UserDataStorage.serverNowTime;
            }
        }
        public bool isFired
        {
            get
            {
                return endTime < UserDataStorage.serverNowTime;
            }
        }
        public bool isCollected
        {
            get
            {
                // A day-based code never reports collected, even when its code is in SentCodes.
                for (int i = 0; i < UserDataStorage.SentCodes.Count; i++)
                {
                    if (UserDataStorage.SentCodes[i] == (ObscuredString)code
                        && !isWorkByDays)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        public bool isWorkByDays
        {
            get
            {
                return WorkingDaysOfWeek != null && WorkingDaysOfWeek.Count >= 1;
            }
        }

        public bool isWorkToday {
            get{
                var today = UserDataStorage.serverNowTime.DayOfWeek;
                // Uses System.DayOfWeek numbering, where Sunday is 0 and Saturday is 6, so a
                // listed 1 means Monday.
                return (WorkingDaysOfWeek.Contains((Int32)today));
            }
        }
    }
}
