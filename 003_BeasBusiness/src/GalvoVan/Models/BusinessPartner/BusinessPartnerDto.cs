/*
 * Public shape of a business partner: it exposes GroupName instead of the numeric GroupCode and
 * leaves out the price list, validity, frozen, currency, contact, sales person and shipping fields
 * that BusinessPartnerDB holds.
 */
using System.ComponentModel.DataAnnotations;

namespace BeasBusiness.Models.BusinessPartner;

public class BusinessPartnerDto
{
    /// <summary>
    /// MinLength(1) makes validation reject an empty code; a whitespace-only code still passes.
    /// </summary>
    [MinLength(1)]
    public required string CardCode { get; set; }

    public string? CardName { get; set; }

    public string? CardType { get; set; }

    public string? GroupName { get; set; }

    public string? Address { get; set; }

    public string? ZipCode { get; set; }

    public string? MailAddres { get; set; }

    public string? MailZipCode { get; set; }

    public string? City { get; set; }

    public string? Country { get; set; }

    public string? Phone1 { get; set; }

    public string? Phone2 { get; set; }

    public string? Fax { get; set; }

    public string? EMail { get; set; }

    public string? Pager { get; set; }

    public string? Cellular { get; set; }

    public string? Notes { get; set; }

    public string? FreeText { get; set; }
}
