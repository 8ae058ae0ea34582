/*
 * Holds the list of mapped authorities bound from the "Identity" configuration section.
 */
namespace Lordetro.Em2s.Application.Foundation.Configuration;

public class MappedAuthoritySettings
{
    public const string Key = "Identity";

    /// <summary>
    /// Defaults to an empty array, so a missing section gives an empty collection, not null.
    /// </summary>
    public IReadOnlyCollection<MappedAuthority> MappedAuthorities { get; set; } = Array.Empty<MappedAuthority>();
}
