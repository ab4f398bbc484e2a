/*
 * Describes the timecard data exchanged with other code. TimeCard maps each property to a JSON key
 * of the same name through Newtonsoft attributes, and adds one computed display property.
 * TimecardRequest holds the filter values for a timecard lookup, with real DateTime dates and an
 * int manager ID. TimeCard instead keeps its dates and manager ID as strings. TimeClockComment
 * holds one comment with its ID and a date string.
 */
using System;
using Newtonsoft.Json;



namespace AlreLio.Models
{
    /// <summary>
    /// One pay-period timecard row for a person, with hours split by category, approval state and
    /// counts of related items.
    /// </summary>
    public class TimeCard
    {
        [JsonProperty("RecordIndex")]
        public int RecordIndex { get; set; }
        [JsonProperty("PayPeriod")]
        public string PayPeriod { get; set; }
        [JsonProperty("PersonID")]
        public int PersonID { get; set; }
        [JsonProperty("Firstname")]
        public string Firstname { get; set; }
        [JsonProperty("Lastname")]
        public string Lastname { get; set; }
        [JsonProperty("FullName")]
        public string FullName { get; set; }
        /// <summary>
        /// This is a string here, while TimecardRequest.PTOManagerID is an int, so any code that
        /// compares the two must convert one of them.
        /// </summary>
        [JsonProperty("PTOManagerID")]
        public string PTOManagerID { get; set; }
        [JsonProperty("Manager")]
        public string Manager { get; set; }
        [JsonProperty("Approved")]
        public bool Approved { get; set; }
        [JsonProperty("Submitted")]
        public bool Submitted { get; set; }
        /// <summary>
        /// Display text built from Submitted. It has no setter, so deserialization never fills it.
        /// Newtonsoft still writes public getter-only properties when serializing, so it can appear
        /// in output under its own name.
        /// </summary>
        public string SubmittedText
        {
            get
            {
                if (this.Submitted)
                {
                    return "Submitted";
                }
                else
                {
                    return "";
                }
            }
        }
        [JsonProperty("StartDate")]
        public string StartDate { get; set; }
        [JsonProperty("EndDate")]
        public string EndDate { get; set; }
        [JsonProperty("PayRange")]
        public string PayRange { get; set; }
        [JsonProperty("RegHours")]
        public double RegHours { get; set; }
        [JsonProperty("OTHours")]
        public double OTHours { get; set; }
        [JsonProperty("DTHours")]
        public double DTHours { get; set; }
        [JsonProperty("TimeOffHours")]
        public double TimeOffHours { get; set; }
        [JsonProperty("TotalRate")]
        public double TotalRate { get; set; }
        [JsonProperty("PaidTimeOffHours")]
        public double PaidTimeOffHours { get; set; }
        [JsonProperty("UnPaidTimeOffHours")]
        public double UnPaidTimeOffHours { get; set; }
        [JsonProperty("DeductionHours")]
        public double DeductionHours { get; set; }
        [JsonProperty("EmployeeStatusID")]
        public int EmployeeStatusID { get; set; }
        [JsonProperty("EmployeeID")]
        public string EmployeeID { get; set; }
        [JsonProperty("SubmittedDate")]
        public string SubmittedDate { get; set; }
        [JsonProperty("ApprovedDate")]
        public string ApprovedDate { get; set; }
        [JsonProperty("SubmittedBy")]
        public string SubmittedBy { get; set; }
        [JsonProperty("ApprovedBy")]
        public string ApprovedBy { get; set; }
        [JsonProperty("MissingPunchesCount")]
        public int MissingPunchesCount { get; set; }
        [JsonProperty("CommentsCount")]
        public int CommentsCount { get; set; }
        [JsonProperty("EntryNotesCount")]
        public int EntryNotesCount { get; set; }
        [JsonProperty("ManagerFirstName")]
        public string ManagerFirstName { get; set; }
        [JsonProperty("ManagerLastName")]
        public string ManagerLastName { get; set; }

    }

    /// <summary>
    /// Plain settable values with no JSON attributes, so they serialize under their property names.
    /// None of them are checked here, so zero IDs and default dates pass through unchanged.
    /// </summary>
    public class TimecardRequest
    {
        public int CompanyID { get; set; }
        public int PersonID { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public int PTOManagerID { get; set; }
        public int Year { get; set; }
        public int PayScheduleMasterID { get; set; }
    }
    public class TimeClockComment
    {
        public int TimeclockCommentId { get; set; }
        public string Comment { get; set; }
        public string Date { get; set; }

        /// <summary>
        /// An empty constructor, so object initializers and serializers can create an instance
        /// without arguments.
        /// </summary>
        public TimeClockComment()
        {

        }
        /// <summary>
        /// The arguments come in the order ID, date, comment, which differs from the property
        /// order. Callers passing positional strings must match it, or Date and Comment get
        /// swapped.
        /// </summary>
        public TimeClockComment(int timeclockCommentId, string date, string comment)
        {
            TimeclockCommentId = timeclockCommentId;
            Date = date;
            Comment = comment;
        }

    }
}
