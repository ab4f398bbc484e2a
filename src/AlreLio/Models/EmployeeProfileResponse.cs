/*
 * Holds an employee's contact details, home address and photo as returned by the API.
 */
using System.IO;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace AlreLio.Models
{
    public class EmployeeProfileResponse
    {
        public string WorkEmail { get; set; }
        public string WorkPhone { get; set; }
        public string MobilePhone { get; set; }
        public string HomeAddr1 { get; set; }
        public string HomeAddr2 { get; set; }
        public string HomeAddr3 { get; set; }
        public string HomeCity { get; set; }
        public string StateCode { get; set; }
        public string HomeZipCode { get; set; }
        /// <summary>
        /// The employee's photo, base64 in the JSON; null when there is none.
        /// </summary>
        public byte[] ImageFile { get; set; }

        /// <summary>
        /// JsonIgnore keeps this derived property out of JSON. Each time the image loads, the
        /// factory opens a new MemoryStream over the same bytes, so the source can be read more
        /// than once.
        /// </summary>
        [JsonIgnore]
        public ImageSource ImageFileSource => ImageFile == null ? null : ImageSource.FromStream(() => new MemoryStream(ImageFile));
    }
}
