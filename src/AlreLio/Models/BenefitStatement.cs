/*
 * Holds benefit statement rows from the API, each a package's coverage window, with the list kept
 * under BenefitStatements in the response wrapper.
 */
using System;
using System.Collections.Generic;

namespace AlreLio.Models
{
    /// <summary>
    /// One benefit coverage period of a package.
    /// </summary>
    public class BenefitStatement
    {
        public int PackageID { get; set; }
        public string PackageName { get; set; }
        /// <summary>
        /// Nullable, so a missing or null date in the JSON stays null rather than becoming
        /// DateTime.MinValue.
        /// </summary>
        public DateTime? EffectiveDate { get; set; }
        public DateTime? ExpirationDate { get; set; }
        public int DefaultBenefitStatement { get; set; }
    }

    public class BenefitStatementResponse
    {
        public List<BenefitStatement> BenefitStatements { get; set; }
    }
}
