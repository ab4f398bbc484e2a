/*
 * Carries everything the time clock screen needs for one person in a single API answer. The six
 * code groups (project and cost centers 1 to 5) are spread over parallel properties that line up
 * by number.
 */
using System;
using System.Collections.Generic;

namespace AlreLio.Models
{
    /// <summary>
    /// The time clock's status and rules for one person: the last punch, the codes they may punch
    /// to (key 0 is the "Select" entry), which of them are required and their defaults.
    /// </summary>
    public class TimeAndAttendanceInfoResponse
    {
        public int TimeClockStatus { get; set; }
        /// <summary>
        /// Null when the JSON gives no last punch.
        /// </summary>
        public DateTime? LastPunch { get; set; }
        public bool BreakEntryEnabled { get; set; }
        public bool LunchEntryEnabled { get; set; }
        public List<string> IPAddresses { get; set; }
        public double MealBreakMinimumLength { get; set; }
        public int CostCenterConfiguration_ID { get; set; }

        /// <summary>
        /// The _TC flags pair with the code dictionaries below by number: RequireCC2Entry_TC
        /// applies to CostCenter2Codes, and so on.
        /// </summary>
        public bool RequireProjectEntry_TC { get; set; }
        public bool RequireCC1Entry_TC { get; set; }
        public bool RequireCC2Entry_TC { get; set; }
        public bool RequireCC3Entry_TC { get; set; }
        public bool RequireCC4Entry_TC { get; set; }
        public bool RequireCC5Entry_TC { get; set; }

        /// <summary>
        /// Each dictionary maps a code id to its display text, and an id of 0 means the "Select"
        /// entry.
        /// </summary>
        public Dictionary<int, string> ProjectCodes { get; set; }
        public Dictionary<int, string> CostCenter1Codes { get; set; }
        public Dictionary<int, string> CostCenter2Codes { get; set; }
        public Dictionary<int, string> CostCenter3Codes { get; set; }
        public Dictionary<int, string> CostCenter4Codes { get; set; }
        public Dictionary<int, string> CostCenter5Codes { get; set; }

        /// <summary>
        /// Each code group has both a current id and a Default id, paired by number with the
        /// dictionaries above.
        /// </summary>
        public int ProjectCode_ID { get; set; }
        public int DefaultProjectCode_ID { get; set; }
        public int CostCenter1_ID { get; set; }
        public int CostCenter2_ID { get; set; }
        public int CostCenter3_ID { get; set; }
        public int CostCenter4_ID { get; set; }
        public int CostCenter5_ID { get; set; }
        public int DefaultCostCenter1_ID { get; set; }
        public int DefaultCostCenter2_ID { get; set; }
        public int DefaultCostCenter3_ID { get; set; }
        public int DefaultCostCenter4_ID { get; set; }
        public int DefaultCostCenter5_ID { get; set; }

        /// <summary>
        /// Display names of cost centers 1 to 5, one per group.
        /// </summary>
        public string CostCenter1_Name { get; set; }
        public string CostCenter2_Name { get; set; }
        public string CostCenter3_Name { get; set; }
        public string CostCenter4_Name { get; set; }
        public string CostCenter5_Name { get; set; }
    }
}
