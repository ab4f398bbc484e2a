using System.Collections.Generic;

namespace AlreLio.Models
{
    /// <summary>
    /// A lookup list under its name: {"DropDownDetail": {"Name": {"0": "Select ...", "id": "text"}}}.
    /// </summary>
    public class DropdownDataResponse
    {
        public Dictionary<string, Dictionary<int, string>> DropDownDetail { get; set; }
    }
}
