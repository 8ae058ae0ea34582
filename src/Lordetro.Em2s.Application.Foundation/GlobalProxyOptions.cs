/*
 * Holds proxy settings (on/off flag, host, port and credentials) read from the configuration
 * section named by Key.
 */
using System.Diagnostics.CodeAnalysis;

namespace Lordetro.Em2s.Application.Foundation;

[ExcludeFromCodeCoverage]
internal class GlobalProxyOptions
{
    public static string Key => "Proxy";
    public bool Enabled { get; init; }
    public string Host { get; init; }
    public int Port { get; init; }
    public string User { get; init; }
    public string Password { get; init; }
}
