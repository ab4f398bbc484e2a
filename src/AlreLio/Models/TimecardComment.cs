/*
 * Holds timecard comments from the API: who wrote each one, its text and when it was created,
 * listed under TimecardComments.
 */
using System;
using System.Collections.Generic;

namespace AlreLio.Models
{
    public class TimecardComment
    {
        public int TimeclockCommentID { get; set; }
        public int PersonID { get; set; }
        public string Comment { get; set; }
        public DateTime CreatedDate { get; set; }
    }

    public class TimecardCommentResponse
    {
        public List<TimecardComment> TimecardComments { get; set; }
    }
}
