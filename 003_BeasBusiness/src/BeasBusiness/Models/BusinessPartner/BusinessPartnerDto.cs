/*
 * Public shape of a business partner. It has the contact fields of BusinessPartnerDB and a
 * GroupName where the entity has the numeric GroupCode, and it leaves out the validity, frozen and
 * deleted columns.
 */
using System.ComponentModel.DataAnnotations;

namespace BeasBusiness.Models.BusinessPartner;

public class BusinessPartnerDto
{
    /// <summary>
    /// MinLength(1) rejects an empty CardCode only when data-annotation validation runs; required
    /// just forces initializers to set it.
    /// </summary>
    [MinLength(1)]
    public required string CardCode { get; set; }
    public string? CardName { get; set; }
    public string? CardType { get; set; }
    public string? GroupName { get; set; }
    public string? Address { get; set; }
    public string? ZipCode { get; set; }
    public string? MailAddres { get; set; }
    public string? City { get; set; }
    public string? Country { get; set; }
    public string? Phone1 { get; set; }
    public string? Phone2 { get; set; }
    public string? Fax { get; set; }
    public string? EMail { get; set; }
    public string? Pager { get; set; }
    public string? Cellular { get; set; }
    public string? Notes { get; set; }
}
