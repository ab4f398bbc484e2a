using System.IO;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace AlreLio.Models
{
    /// <summary>
    /// The signed-in user and what the menu may offer them.
    /// </summary>
    public class MobileUserResponse
    {
        public int PersonID { get; set; }
        public int CompanyID { get; set; }
        public int TimeStyleID { get; set; }
        public bool AllowMobilePunch { get; set; }
        public bool PaidTimeOff { get; set; }
        public bool BenefitStatements { get; set; }
        public bool TotalBenefitsStatement { get; set; }
        public string TotalBenefitsStatementName { get; set; }
        public bool PayStubs { get; set; }
        public bool EmployeeDirectory { get; set; }
        public string TimeCardSubmitAcknowledgement { get; set; }
        public bool Ignore_IP_Restriction { get; set; }
        /// <summary>
        /// The company logo, base64 in the JSON; null when the company has none.
        /// </summary>
        public byte[] Logo { get; set; }

        [JsonIgnore]
        public ImageSource LogoImageSource => Logo == null ? null : ImageSource.FromStream(() => new MemoryStream(Logo));
    }
}
