/*
 * Row shapes for the CollectionTask and Account tables. DbBaseAsync.MapRow can fill them, matching
 * each column to the property of the same name regardless of case and leaving a property at its
 * default when its column is NULL.
 */
using System;

namespace JackyunService.Entity.System
{
    /// <summary>
    /// A row of the CollectionTask table.
    /// </summary>
    public class CollectionItem
    {
        public Guid CollectionId { get; set; }
        /// <summary>
        /// CollectionType, ExecutionType, Progress and Result hold the byte values of the
        /// Entity.Core enums (Result uses TaskResult); for example, Progress 2 is Done and 0 is not
        /// started.
        /// </summary>
        public byte CollectionType { get; set; }
        public DateTime ConditionStartTime { get; set; }
        public DateTime ConditionEndTime { get; set; }
        public short IntervalDayCount { get; set; }
        public DateTime ExecutionStartTime { get; set; }
        public DateTime ExecutionEndTime { get; set; }
        public byte ExecutionType { get; set; }
        public byte Progress { get; set; }
        public byte Result { get; set; }
        public string Memo { get; set; }
        public bool Available { get; set; }
        public DateTime UpdateTime { get; set; }
    }

    /// <summary>
    /// A row of the Account table.
    /// </summary>
    public class Account
    {
        public int AccountId { get; set; }
        public string AccountName { get; set; }
        public DateTime UpdateTime { get; set; }
        public string LoginName { get; set; }
        public string LoginPasswordHash { get; set; }
    }
}
