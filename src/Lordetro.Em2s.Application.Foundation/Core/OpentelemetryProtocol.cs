/*
 * Internal enum offering two protocol choices: gRPC and HTTP.
 */
namespace Lordetro.Em2s.Application.Foundation.Core;

internal enum OpentelemetryProtocol
{
    Grpc,
    Http
}
