/*
 * Holds a maker's contact details and the Device models it lists. Every string and the list start
 * non-null, so a new Company can be read or filled without null checks. The enum pairs each model
 * with the PRS number it reports.
 */
using DesktopApp.Models;

namespace MivevelIntegrated.Models
{
    /// <summary>
    /// The maker and the models it lists.
    /// </summary>
    public class Company
    {
        public string CompanyID { get; set; } = string.Empty;
        public string CompanyName { get; set; } = string.Empty;
        public string ContactName { get; set; } = string.Empty;
        public string ContactTitle { get; set; } = string.Empty;
        public string Address { get; set; } = string.Empty;
        public string City { get; set; } = string.Empty;
        public string PostalCode { get; set; } = string.Empty;
        public string Country { get; set; } = string.Empty;
        public string Phone { get; set; } = string.Empty;
        public string Fax { get; set; } = string.Empty;
        public List<Device> Devices { get; set; } = new();
    }

    /// <summary>
    /// The PRS code each model reports.
    /// </summary>
    public enum MIVEVEL_PRSCode
    {
        RICUA = 2030,
        RICUD = 2053,
        QPM1 = 2087,
    }
}
