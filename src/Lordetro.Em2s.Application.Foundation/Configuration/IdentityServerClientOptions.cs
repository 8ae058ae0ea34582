/*
 * Declares an internal single-member enum and a settings class carrying an authority URI, client
 * id and scope.
 */
namespace FendaVia.Em2s.Publication
{
    internal enum MessageBusFeature
    {
        MessageBus
    }
}

namespace Lordetro.Em2s.Application.Foundation.Configuration
{
    public class IdentityServerClientOptions
    {
        public Uri Authority { get; set; }

        public string ClientId { get; set; }

        public string Scope { get; set; }
    }
}
