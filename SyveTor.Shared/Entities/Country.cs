/*
 * Models a country with a display name, a three-letter code and two flags, and carries a fixed,
 * in-code list of countries that is handed out as seed data. The list is one static collection,
 * built once before the type's statics are first used, and GetSeedData returns that same
 * collection on every call. The validation rules are data-annotation attributes on the properties,
 * so they take effect only where a validator or framework reads them. ToString supplies the name
 * for display and falls back to a placeholder text when no name has been set.
 */
namespace SyveTor.Shared.Entities;

using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;

/// <summary>
/// Country gets its Id from Entity; the seed list below assigns it. The class declares no
/// constructor, so a new instance starts with Name and IsoName null and both flags false until they
/// are assigned.
/// </summary>
public class Country : Entity
{
	/// <summary>
	/// Every entry is built with a target-typed new() that infers Country from the collection's
	/// element type, and sets only the inherited Id, IsoName and Name. IsBlocked and IsDefault are
	/// never set here, so every seed country has both flags false and none of them is the default.
	/// Literals such as 004 or 040 are plain decimal values in C#, which has no octal literals, so
	/// 004 is just 4. Collection&lt;T&gt; keeps insertion order, so the entries enumerate in the
	/// order written, which follows the German names with umlauts sorted as their base letter
	/// (Ägypten after Afghanistan). Each IsoName in the list is three letters, which meets the
	/// length rules on that property.
	/// </summary>
	private static readonly Collection<Country> AllCountries = new()
	{
		new() {Id = 004, IsoName = "AFG", Name = "Afghanistan"},
		new() {Id = 818, IsoName = "EGY", Name = "Ägypten"},
		new() {Id = 008, IsoName = "ALB", Name = "Albanien"},
		new() {Id = 012, IsoName = "DZA", Name = "Algerien"},
		new() {Id = 850, IsoName = "VIR", Name = "Amerikanische Jungferninseln"},
		new() {Id = 016, IsoName = "ASM", Name = "Amerikanisch-Samoa"},
		new() {Id = 020, IsoName = "AND", Name = "Andorra"},
		new() {Id = 024, IsoName = "AGO", Name = "Angola"},
		new() {Id = 660, IsoName = "AIA", Name = "Anguilla"},
		new() {Id = 028, IsoName = "ATG", Name = "Antigua und Barbuda"},
		new() {Id = 226, IsoName = "GNQ", Name = "Äquatorialguinea"},
		new() {Id = 032, IsoName = "ARG", Name = "Argentinien"},
		new() {Id = 051, IsoName = "ARM", Name = "Armenien"},
		new() {Id = 533, IsoName = "ABW", Name = "Aruba"},
		new() {Id = 031, IsoName = "AZE", Name = "Aserbaidschan"},
		new() {Id = 231, IsoName = "ETH", Name = "Äthiopien"},
		new() {Id = 036, IsoName = "AUS", Name = "Australien"},
		new() {Id = 044, IsoName = "BHS", Name = "Bahamas"},
		new() {Id = 048, IsoName = "BHR", Name = "Bahrain"},
		new() {Id = 050, IsoName = "BGD", Name = "Bangladesch"},
		new() {Id = 052, IsoName = "BRB", Name = "Barbados"},
		new() {Id = 112, IsoName = "BLR", Name = "Belarus"},
		new() {Id = 056, IsoName = "BEL", Name = "Belgien"},
		new() {Id = 084, IsoName = "BLZ", Name = "Belize"},
		new() {Id = 204, IsoName = "BEN", Name = "Benin"},
		new() {Id = 060, IsoName = "BMU", Name = "Bermuda"},
		new() {Id = 064, IsoName = "BTN", Name = "Bhutan"},
		new() {Id = 068, IsoName = "BOL", Name = "Bolivien"},
		new() {Id = 070, IsoName = "BIH", Name = "Bosnien und Herzegowina"},
		new() {Id = 072, IsoName = "BWA", Name = "Botsuana"},
		new() {Id = 076, IsoName = "BRA", Name = "Brasilien"},
		new() {Id = 092, IsoName = "VGB", Name = "Britische Jungferninseln"},
		new() {Id = 096, IsoName = "BRN", Name = "Brunei Darussalam"},
		new() {Id = 100, IsoName = "BGR", Name = "Bulgarien"},
		new() {Id = 854, IsoName = "BFA", Name = "Burkina Faso"},
		new() {Id = 108, IsoName = "BDI", Name = "Burundi"},
		new() {Id = 132, IsoName = "CPV", Name = "Cabo Verde"},
		new() {Id = 152, IsoName = "CHL", Name = "Chile"},
		new() {Id = 156, IsoName = "CHN", Name = "China"},
		new() {Id = 184, IsoName = "COK", Name = "Cookinseln"},
		new() {Id = 188, IsoName = "CRI", Name = "Costa Rica"},
		new() {Id = 384, IsoName = "CIV", Name = "Côte d'Ivoire"},
		new() {Id = 208, IsoName = "DNK", Name = "Dänemark"},
		new() {Id = 276, IsoName = "DEU", Name = "Deutschland"},
		new() {Id = 212, IsoName = "DMA", Name = "Dominica"},
		new() {Id = 214, IsoName = "DOM", Name = "Dominikanische Republik"},
		new() {Id = 262, IsoName = "DJI", Name = "Dschibuti"},
		new() {Id = 218, IsoName = "ECU", Name = "Ecuador"},
		new() {Id = 222, IsoName = "SLV", Name = "El Salvador"},
		new() {Id = 232, IsoName = "ERI", Name = "Eritrea"},
		new() {Id = 233, IsoName = "EST", Name = "Estland"},
		new() {Id = 748, IsoName = "SWZ", Name = "Eswatini"},
		new() {Id = 238, IsoName = "FLK", Name = "Falklandinseln"},
		new() {Id = 234, IsoName = "FRO", Name = "Färöer"},
		new() {Id = 242, IsoName = "FJI", Name = "Fidschi"},
		new() {Id = 246, IsoName = "FIN", Name = "Finnland"},
		new() {Id = 250, IsoName = "FRA", Name = "Frankreich"},
		new() {Id = 254, IsoName = "GUF", Name = "Französisch-Guayana"},
		new() {Id = 258, IsoName = "PYF", Name = "Französisch-Polynesien"},
		new() {Id = 266, IsoName = "GAB", Name = "Gabun"},
		new() {Id = 270, IsoName = "GMB", Name = "Gambia"},
		new() {Id = 275, IsoName = "PSE", Name = "Gazastreifen"},
		new() {Id = 268, IsoName = "GEO", Name = "Georgien"},
		new() {Id = 288, IsoName = "GHA", Name = "Ghana"},
		new() {Id = 292, IsoName = "GIB", Name = "Gibraltar"},
		new() {Id = 308, IsoName = "GRD", Name = "Grenada"},
		new() {Id = 300, IsoName = "GRC", Name = "Griechenland"},
		new() {Id = 304, IsoName = "GRL", Name = "Grönland"},
		new() {Id = 826, IsoName = "GBR", Name = "Großbritannien"},
		new() {Id = 312, IsoName = "GLP", Name = "Guadeloupe"},
		new() {Id = 316, IsoName = "GUM", Name = "Guam"},
		new() {Id = 320, IsoName = "GTM", Name = "Guatemala"},
		new() {Id = 831, IsoName = "GGY", Name = "Guernsey"},
		new() {Id = 324, IsoName = "GIN", Name = "Guinea"},
		new() {Id = 624, IsoName = "GNB", Name = "Guinea-Bissau"},
		new() {Id = 328, IsoName = "GUY", Name = "Guyana"},
		new() {Id = 332, IsoName = "HTI", Name = "Haiti"},
		new() {Id = 340, IsoName = "HND", Name = "Honduras"},
		new() {Id = 344, IsoName = "HKG", Name = "Hongkong"},
		new() {Id = 356, IsoName = "IND", Name = "Indien"},
		new() {Id = 360, IsoName = "IDN", Name = "Indonesien"},
		new() {Id = 833, IsoName = "IMN", Name = "Insel Man"},
		new() {Id = 368, IsoName = "IRQ", Name = "Irak"},
		new() {Id = 364, IsoName = "IRN", Name = "Iran"},
		new() {Id = 372, IsoName = "IRL", Name = "Irland"},
		new() {Id = 352, IsoName = "ISL", Name = "Island"},
		new() {Id = 376, IsoName = "ISR", Name = "Israel"},
		new() {Id = 380, IsoName = "ITA", Name = "Italien"},
		new() {Id = 388, IsoName = "JAM", Name = "Jamaika"},
		new() {Id = 392, IsoName = "JPN", Name = "Japan"},
		new() {Id = 887, IsoName = "YEM", Name = "Jemen"},
		new() {Id = 832, IsoName = "JEY", Name = "Jersey"},
		new() {Id = 400, IsoName = "JOR", Name = "Jordanien"},
		new() {Id = 136, IsoName = "CYM", Name = "Kaimaninseln"},
		new() {Id = 116, IsoName = "KHM", Name = "Kambodscha"},
		new() {Id = 120, IsoName = "CMR", Name = "Kamerun"},
		new() {Id = 124, IsoName = "CAN", Name = "Kanada"},
		new() {Id = 398, IsoName = "KAZ", Name = "Kasachstan"},
		new() {Id = 634, IsoName = "QAT", Name = "Katar"},
		new() {Id = 404, IsoName = "KEN", Name = "Kenia"},
		new() {Id = 417, IsoName = "KGZ", Name = "Kirgisistan"},
		new() {Id = 296, IsoName = "KIR", Name = "Kiribati"},
		new() {Id = 166, IsoName = "CCK", Name = "Kokosinseln (Keelinginseln)"},
		new() {Id = 170, IsoName = "COL", Name = "Kolumbien"},
		new() {Id = 174, IsoName = "COM", Name = "Komoren"},
		new() {Id = 178, IsoName = "COG", Name = "Kongo"},
		new() {Id = 180, IsoName = "COD", Name = "Kongo, Demokratische Republik"},
		new() {Id = 408, IsoName = "PRK", Name = "Korea, Demokratische Volksrepublik"},
		new() {Id = 410, IsoName = "KOR", Name = "Korea, Republik"},
		new() {Id = 191, IsoName = "HRV", Name = "Kroatien"},
		new() {Id = 192, IsoName = "CUB", Name = "Kuba"},
		new() {Id = 414, IsoName = "KWT", Name = "Kuwait"},
		new() {Id = 418, IsoName = "LAO", Name = "Laos"},
		new() {Id = 426, IsoName = "LSO", Name = "Lesotho"},
		new() {Id = 428, IsoName = "LVA", Name = "Lettland"},
		new() {Id = 422, IsoName = "LBN", Name = "Libanon"},
		new() {Id = 430, IsoName = "LBR", Name = "Liberia"},
		new() {Id = 434, IsoName = "LBY", Name = "Libyen"},
		new() {Id = 438, IsoName = "LIE", Name = "Liechtenstein"},
		new() {Id = 440, IsoName = "LTU", Name = "Litauen"},
		new() {Id = 442, IsoName = "LUX", Name = "Luxemburg"},
		new() {Id = 446, IsoName = "MAC", Name = "Macau"},
		new() {Id = 450, IsoName = "MDG", Name = "Madagaskar"},
		new() {Id = 454, IsoName = "MWI", Name = "Malawi"},
		new() {Id = 458, IsoName = "MYS", Name = "Malaysia"},
		new() {Id = 462, IsoName = "MDV", Name = "Malediven"},
		new() {Id = 466, IsoName = "MLI", Name = "Mali"},
		new() {Id = 470, IsoName = "MLT", Name = "Malta"},
		new() {Id = 504, IsoName = "MAR", Name = "Marokko"},
		new() {Id = 584, IsoName = "MHL", Name = "Marshallinseln"},
		new() {Id = 474, IsoName = "MTQ", Name = "Martinique"},
		new() {Id = 478, IsoName = "MRT", Name = "Mauretanien"},
		new() {Id = 480, IsoName = "MUS", Name = "Mauritius"},
		new() {Id = 175, IsoName = "MYT", Name = "Mayotte"},
		new() {Id = 484, IsoName = "MEX", Name = "Mexiko"},
		new() {Id = 583, IsoName = "FSM", Name = "Mikronesien"},
		new() {Id = 498, IsoName = "MDA", Name = "Moldau"},
		new() {Id = 492, IsoName = "MCO", Name = "Monaco"},
		new() {Id = 496, IsoName = "MNG", Name = "Mongolei"},
		new() {Id = 499, IsoName = "MNE", Name = "Montenegro"},
		new() {Id = 500, IsoName = "MSR", Name = "Montserrat"},
		new() {Id = 508, IsoName = "MOZ", Name = "Mosambik"},
		new() {Id = 104, IsoName = "MMR", Name = "Myanmar"},
		new() {Id = 516, IsoName = "NAM", Name = "Namibia"},
		new() {Id = 520, IsoName = "NRU", Name = "Nauru"},
		new() {Id = 524, IsoName = "NPL", Name = "Nepal"},
		new() {Id = 540, IsoName = "NCL", Name = "Neukaledonien"},
		new() {Id = 554, IsoName = "NZL", Name = "Neuseeland"},
		new() {Id = 558, IsoName = "NIC", Name = "Nicaragua"},
		new() {Id = 528, IsoName = "NLD", Name = "Niederlande"},
		new() {Id = 562, IsoName = "NER", Name = "Niger"},
		new() {Id = 566, IsoName = "NGA", Name = "Nigeria"},
		new() {Id = 570, IsoName = "NIU", Name = "Niue"},
		new() {Id = 580, IsoName = "MNP", Name = "Nördliche Marianen"},
		new() {Id = 807, IsoName = "MKD", Name = "Nordmazedonien"},
		new() {Id = 574, IsoName = "NFK", Name = "Norfolkinsel"},
		new() {Id = 578, IsoName = "NOR", Name = "Norwegen"},
		new() {Id = 512, IsoName = "OMN", Name = "Oman"},
		new() {Id = 040, IsoName = "AUT", Name = "Österreich"},
		new() {Id = 586, IsoName = "PAK", Name = "Pakistan"},
		new() {Id = 585, IsoName = "PLW", Name = "Palau"},
		new() {Id = 591, IsoName = "PAN", Name = "Panama"},
		new() {Id = 598, IsoName = "PNG", Name = "Papua-Neuguinea"},
		new() {Id = 600, IsoName = "PRY", Name = "Paraguay"},
		new() {Id = 604, IsoName = "PER", Name = "Peru"},
		new() {Id = 608, IsoName = "PHL", Name = "Philippinen"},
		new() {Id = 612, IsoName = "PCN", Name = "Pitcairninseln"},
		new() {Id = 616, IsoName = "POL", Name = "Polen"},
		new() {Id = 620, IsoName = "PRT", Name = "Portugal"},
		new() {Id = 630, IsoName = "PRI", Name = "Puerto Rico"},
		new() {Id = 638, IsoName = "REU", Name = "Réunion"},
		new() {Id = 646, IsoName = "RWA", Name = "Ruanda"},
		new() {Id = 642, IsoName = "ROU", Name = "Rumänien"},
		new() {Id = 643, IsoName = "RUS", Name = "Russische Föderation"},
		new() {Id = 663, IsoName = "MAF", Name = "Saint-Martin"},
		new() {Id = 090, IsoName = "SLB", Name = "Salomonen"},
		new() {Id = 894, IsoName = "ZMB", Name = "Sambia"},
		new() {Id = 882, IsoName = "WSM", Name = "Samoa"},
		new() {Id = 674, IsoName = "SMR", Name = "San Marino"},
		new() {Id = 678, IsoName = "STP", Name = "São Tomé und Príncipe"},
		new() {Id = 682, IsoName = "SAU", Name = "Saudi-Arabien"},
		new() {Id = 752, IsoName = "SWE", Name = "Schweden"},
		new() {Id = 756, IsoName = "CHE", Name = "Schweiz"},
		new() {Id = 686, IsoName = "SEN", Name = "Senegal"},
		new() {Id = 688, IsoName = "SRB", Name = "Serbien"},
		new() {Id = 690, IsoName = "SYC", Name = "Seychellen"},
		new() {Id = 694, IsoName = "SLE", Name = "Sierra Leone"},
		new() {Id = 716, IsoName = "ZWE", Name = "Simbabwe"},
		new() {Id = 702, IsoName = "SGP", Name = "Singapur"},
		new() {Id = 703, IsoName = "SVK", Name = "Slowakei"},
		new() {Id = 705, IsoName = "SVN", Name = "Slowenien"},
		new() {Id = 706, IsoName = "SOM", Name = "Somalia"},
		new() {Id = 724, IsoName = "ESP", Name = "Spanien"},
		new() {Id = 744, IsoName = "SJM", Name = "Spitzbergen"},
		new() {Id = 144, IsoName = "LKA", Name = "Sri Lanka"},
		new() {Id = 652, IsoName = "BLM", Name = "St. Barthélemy"},
		new() {Id = 659, IsoName = "KNA", Name = "St. Kitts und Nevis"},
		new() {Id = 662, IsoName = "LCA", Name = "St. Lucia"},
		new() {Id = 666, IsoName = "SPM", Name = "St. Pierre und Miquelon"},
		new() {Id = 670, IsoName = "VCT", Name = "St. Vincent und die Grenadinen"},
		new() {Id = 710, IsoName = "ZAF", Name = "Südafrika"},
		new() {Id = 729, IsoName = "SDN", Name = "Sudan"},
		new() {Id = 239, IsoName = "SGS", Name = "Südgeorgien und die Südlichen Sandwichinseln"},
		new() {Id = 728, IsoName = "SSD", Name = "Südsudan"},
		new() {Id = 740, IsoName = "SUR", Name = "Suriname"},
		new() {Id = 760, IsoName = "SYR", Name = "Syrien"},
		new() {Id = 762, IsoName = "TJK", Name = "Tadschikistan"},
		new() {Id = 158, IsoName = "TWN", Name = "Taiwan"},
		new() {Id = 834, IsoName = "TZA", Name = "Tansania"},
		new() {Id = 764, IsoName = "THA", Name = "Thailand"},
		new() {Id = 626, IsoName = "TLS", Name = "Timor-Leste"},
		new() {Id = 768, IsoName = "TGO", Name = "Togo"},
		new() {Id = 772, IsoName = "TKL", Name = "Tokelau"},
		new() {Id = 776, IsoName = "TON", Name = "Tonga"},
		new() {Id = 780, IsoName = "TTO", Name = "Trinidad und Tobago"},
		new() {Id = 148, IsoName = "TCD", Name = "Tschad"},
		new() {Id = 203, IsoName = "CZE", Name = "Tschechische Republik"},
		new() {Id = 788, IsoName = "TUN", Name = "Tunesien"},
		new() {Id = 792, IsoName = "TUR", Name = "Türkei"},
		new() {Id = 795, IsoName = "TKM", Name = "Turkmenistan"},
		new() {Id = 796, IsoName = "TCA", Name = "Turks- und Caicosinseln"},
		new() {Id = 798, IsoName = "TUV", Name = "Tuvalu"},
		new() {Id = 800, IsoName = "UGA", Name = "Uganda"},
		new() {Id = 804, IsoName = "UKR", Name = "Ukraine"},
		new() {Id = 348, IsoName = "HUN", Name = "Ungarn"},
		new() {Id = 858, IsoName = "URY", Name = "Uruguay"},
		new() {Id = 860, IsoName = "UZB", Name = "Usbekistan"},
		new() {Id = 548, IsoName = "VUT", Name = "Vanuatu"},
		new() {Id = 336, IsoName = "VAT", Name = "Vatikanstadt"},
		new() {Id = 862, IsoName = "VEN", Name = "Venezuela"},
		new() {Id = 784, IsoName = "ARE", Name = "Vereinigte Arabische Emirate"},
		new() {Id = 840, IsoName = "USA", Name = "Vereinigte Staaten"},
		new() {Id = 704, IsoName = "VNM", Name = "Vietnam"},
		new() {Id = 876, IsoName = "WLF", Name = "Wallis und Futuna"},
		new() {Id = 162, IsoName = "CXR", Name = "Weihnachtsinsel"},
		new() {Id = 732, IsoName = "ESH", Name = "Westsahara"},
		new() {Id = 140, IsoName = "CAF", Name = "Zentralafrikanische Republik"},
		new() {Id = 196, IsoName = "CYP", Name = "Zypern"}
	};

	/// <summary>
	/// Required marks an empty or missing name as invalid for validators. ToString falls back to
	/// its placeholder only when Name is null.
	/// </summary>
	[Required] public string Name { get; set; }

	/// <summary>
	/// MinLength(3) and MaxLength(3) together allow exactly three characters: "DE" fails the
	/// minimum and "DEUT" fails the maximum, each with the same message. Required adds the check
	/// against null or empty. These attributes do not trim or change case, so a value such as "deu"
	/// or "DE " still passes both length checks.
	/// </summary>
	[Required]
	[MaxLength(3, ErrorMessage = "IsoName must have 3 characters.")]
	[MinLength(3, ErrorMessage = "IsoName must have 3 characters.")]
	[Description("The ISO 3166-1 Alpha-3 code of the country.")]
	public string IsoName { get; set; }

	/// <summary>
	/// Display sets the German UI label "Gesperrt". DefaultValue is metadata only and does not
	/// assign the property; the false starting value comes from the default of bool. Required on a
	/// non-nullable bool always passes, because the property can never hold null.
	/// </summary>
	[Required]
	[Display(Name = "Gesperrt")]
	[DefaultValue(false)]
	[Description("True, if all persons or companys from this country are blocked for further events.")]
	public bool IsBlocked { get; set; }

	/// <summary>
	/// The flag is stored per instance, and nothing in this class makes sure that only one country
	/// has it set; the seed data leaves it false for every entry. As with IsBlocked,
	/// DefaultValue(false) describes the default but does not set it, and Required cannot fail on a
	/// bool.
	/// </summary>
	[Required]
	[Display(Name = "Standard")]
	[DefaultValue(false)]
	public bool IsDefault { get; set; }

	/// <summary>
	/// Returns the shared static collection itself as IEnumerable&lt;Country&gt;, not a copy, so
	/// each call yields the same Country objects in the same order. Any change to those objects,
	/// for example setting IsBlocked or IsDefault on a returned entry, is seen by all later
	/// callers. A caller that casts the result back to Collection&lt;Country&gt; can also add or
	/// remove entries for the whole process.
	/// </summary>
	public static IEnumerable<Country> GetSeedData() => AllCountries;

	/// <summary>
	/// The ?? operator replaces only null. An empty Name is returned as an empty string, not as the
	/// placeholder, while a Country that was never given a name prints "%-Country-%".
	/// </summary>
	public override string ToString() => Name ?? "%-Country-%";
}
