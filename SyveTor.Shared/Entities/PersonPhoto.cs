/*
 * A photo entity that keeps its raw bytes and their base64 text in step, because setting either
 * form recomputes the other. Only Photo is mapped to storage. PhotoBase64 accepts a data-URL
 * prefix and strips it before decoding.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Text.RegularExpressions;
using JetBrains.Annotations;
using Microsoft.EntityFrameworkCore;
#nullable enable

namespace SyveTor.Shared.Entities;

[PublicAPI]
public class PersonPhoto : Entity
{
    [NotMapped]
    public Person? Person { get; set; }

#pragma warning disable CA1819 // Properties should not return arrays
    [Required]
    [DataType("varbinary(MAX)")]
    public byte[] Photo
    {
        get => _photoData;
        set
        {
            _photoData = value;
            _base64 = Convert.ToBase64String(value);
        }
    }

    [NotMapped]
    public string PhotoBase64
    {
        get => _base64;
        set
        {
            // For example, "data:image/png;base64,AAAA" becomes "AAAA". Text that is not valid
            // base64 makes FromBase64String throw a FormatException.
            _base64 = TrimRegex.Replace(value, "");
            _photoData = Convert.FromBase64String(_base64);
        }
    }

    public bool Empty => _photoData.Length is 0;

    private string _base64 = string.Empty;
    private byte[] _photoData = [];

    private static readonly Regex TrimRegex = new(@"^data:image/[a-z]+;base64,", RegexOptions.Compiled);
}
