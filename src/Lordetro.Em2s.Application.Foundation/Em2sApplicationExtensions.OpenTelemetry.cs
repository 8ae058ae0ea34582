/*
 * Sets up OpenTelemetry. Metrics collect ASP.NET Core and HttpClient instrumentation into a
 * Prometheus exporter, and traces get an OTLP exporter only when an endpoint is configured.
 */
using Lordetro.Em2s.Application.Foundation.Core;
using Microsoft.Extensions.Configuration;
using OpenTelemetry.Exporter;
using OpenTelemetry.Metrics;
using OpenTelemetry.Trace;

namespace Lordetro.Em2s.Application.Foundation;

public static partial class Em2sApplicationExtensions
{
    static void ConfigureEm2sMetrics(MeterProviderBuilder metrics, IConfiguration configuration)
    {
        metrics.AddAspNetCoreInstrumentation()
               .AddHttpClientInstrumentation()
               .AddPrometheusExporter();
    }

    internal static TracerProviderBuilder AddEm2sOpenTelemetryTracesExporter(this TracerProviderBuilder traces, IConfiguration configuration)
    {
        var endpoint = configuration.GetValue<string>("OpenTelemetry:Endpoint");
        // With no OpenTelemetry:Endpoint set, the builder is returned unchanged and no exporter is
        // added.
        if (string.IsNullOrEmpty(endpoint))
        {
            return traces;
        }

        var protocol = configuration.GetValue("OpenTelemetry:Protocol", OpentelemetryProtocol.Grpc);
        return traces.AddOtlpExporter(exporter =>
        {
            exporter.Endpoint = new Uri(endpoint);
            // Any protocol other than Http, including the Grpc default, selects gRPC.
            exporter.Protocol = protocol == OpentelemetryProtocol.Http ? OtlpExportProtocol.HttpProtobuf : OtlpExportProtocol.Grpc;
        });
    }
}
