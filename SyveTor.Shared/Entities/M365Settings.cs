/*
 * A settings object whose nullable string members start as empty strings rather than null. Active
 * starts off and PollInterval starts at 25.
 */
#nullable enable

using JetBrains.Annotations;

namespace SyveTor.Shared.Entities
{
    [PublicAPI]
    public class M365Settings
	{
        public bool Active { get; set; }

        public string? TenantId { get; set; } = "";
        
        public string? ClientId { get; set; } = "";
        
        public string? ClientSecret { get; set; } = "";

        public string? UserId { get; set; } = "";

        public int PollInterval { get; set; } = 25;
	}
}
