/*
 * Holds pay stub rows from the API: pay period, pay date, check number and net pay for one person
 * and company, listed under PayStubs in the response wrapper.
 */
using System;
using System.Collections.Generic;

namespace AlreLio.Models
{
    public class PayStub
    {
        public int PersonID { get; set; }
        public int CompanyID { get; set; }
        public DateTime PayPeriodStart { get; set; }
        public DateTime PayPeriodEnd { get; set; }
        public DateTime PayDate { get; set; }
        public string Indicator { get; set; }
        public string CheckNumber { get; set; }
        public bool DataStub { get; set; }
        public decimal NetPay { get; set; }
    }

    public class PayStubResponse
    {
        public List<PayStub> PayStubs { get; set; }
    }
}
