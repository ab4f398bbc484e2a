/*
 * Holds the directory listings from the API: each entry is plain name, department, position and
 * work contact strings, gathered in the wrapper's EmployeeDirectoryListings list.
 */
using System.Collections.Generic;

namespace AlreLio.Models
{
    /// <summary>
    /// A colleague as the directory lists them.
    /// </summary>
    public class EmployeeDirectoryInfo
    {
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Department { get; set; }
        public string Position { get; set; }
        public string WorkPhone { get; set; }
        public string WorkEmail { get; set; }
    }

    public class EmployeeDirectoryInfoResponse
    {
        public List<EmployeeDirectoryInfo> EmployeeDirectoryListings { get; set; }
    }
}
