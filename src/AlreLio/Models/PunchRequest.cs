/*
 * Describes one time clock punch for a person and company, with the project and five cost center
 * codes it is booked to.
 */
using System;

namespace AlreLio.Models
{
    /// <summary>
    /// Body of UpdateTimeClock; the JSON keys are these property names.
    /// </summary>
    public class PunchRequest
    {
        public int CompanyID { get; set; }
        public int PersonID { get; set; }
        public DateTime ClockIn { get; set; }
        public bool UseServerTime { get; set; }
        /// <summary>
        /// Integer ids left unset go out as 0, the key that the lookup lists give their "Select"
        /// entry.
        /// </summary>
        public int ProjectCodeID { get; set; }
        public int ModifiedByID { get; set; }
        public string EntryNote { get; set; }
        public int CostCenter1ID { get; set; }
        public int CostCenter2ID { get; set; }
        public int CostCenter3ID { get; set; }
        public int CostCenter4ID { get; set; }
        public int CostCenter5ID { get; set; }
        public int ProjectType { get; set; }
    }
}
