/*
 * Describes one uploaded icon file: its stored and original names, its size, its upload time and
 * its URL.
 */
using System;

namespace BeasBusiness.Models.CustomIcon;

public class CustomIconDto
{
    public string FileName { get; set; } = "";
    public string OriginalName { get; set; } = "";
    public long SizeBytes { get; set; }
    public DateTime UploadedAt { get; set; }
    public string Url { get; set; } = "";
}
