/*
 * Registers the application's services and builds its ASP.NET Core request pipeline. Service setup
 * starts in Initialize, which runs the caller's setup action, binds the runtime configuration and
 * initializes each registered module. The resulting InitializationContext is then threaded through
 * chained steps for runtime, configurator, bus, scheduler, licensing, acquisition, time series and
 * alarm options. Contributions that modules record while initializing, such as object types, alarm
 * actions, event handlers and telemetry actions, are merged into single registrations. The
 * pipeline adds logging, the path base, OpenAPI and Swagger UI, authentication, routing and
 * endpoints with fallback routes, and then hands the pipeline and authorization to the modules.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Configuration;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Linq.Expressions;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Reflection;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.AspNetCore;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Diagnostics;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.AspNetCore.Mvc.ApplicationParts;
using Microsoft.AspNetCore.Mvc.Controllers;
using Microsoft.AspNetCore.OData;
using Microsoft.AspNetCore.Routing;
using Microsoft.AspNetCore.SignalR;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Diagnostics.HealthChecks;
using Microsoft.Extensions.FileProviders;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Http;
using Microsoft.Extensions.Http.Resilience;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Microsoft.FeatureManagement;
using NSwag.AspNetCore;
using Polly;
using Serilog;
using Serilog.Events;
using FendaVia.Em2s;
using FendaVia.Em2s.Alarms;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.Entities;
using FendaVia.Em2s.Execution;
using FendaVia.Em2s.Metadata;
using FendaVia.Em2s.Runtime;
using FendaVia.Em2s.Runtime.Acquisition;
using FendaVia.Em2s.Runtime.Compute;
using FendaVia.Em2s.Runtime.Configuration;
using FendaVia.Em2s.Runtime.License;
using FendaVia.Em2s.Runtime.Services;
using FendaVia.Em2s.Runtime.VersionScope;
using FendaVia.Em2s.ServiceModel.Publication.AspNetCore;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Em2s.Geography;
using FendaVia.Em2s.Hierarchies;
using OpenTelemetry;
using OpenTelemetry.Metrics;
using OpenTelemetry.Resources;
using OpenTelemetry.Trace;
using serilog = Serilog;
using Lordetro.Em2s.Application;
using Lordetro.Em2s.Application.Authorization;
using Lordetro.Em2s.Application.Foundation.Alarms;
using Lordetro.Em2s.Application.Foundation.Authorization;
using Lordetro.Em2s.Application.Foundation.Configuration;
using Lordetro.Em2s.Application.Foundation.Core;
using Lordetro.Em2s.Application.Foundation.Hierarchy;
using Lordetro.Em2s.Application.Foundation.Hosting;
using Lordetro.Em2s.Application.Foundation.Infrastructure;
using Lordetro.Em2s.Application.Foundation.Infrastructure.TimeSeries;
using Lordetro.Em2s.Application.Foundation.Modularity;
using Lordetro.Em2s.Application.Observability;
using Lordetro.Em2s.Application.OpenApi;
using Lordetro.Em2s.Application.BuildingBlocks;
using Lordetro.Em2s.Application.BuildingBlocks.Modularity;
using Lordetro.Em2s.Application.Modularity;
using Lordetro.Em2s.Application.Modularity.Web;
using Lordetro.Em2s.Application.SignalR;
using Lordetro.Em2s.Configuration.Services;
using Lordetro.Em2s.Configuration.Services.ConfigurationTree;
using Lordetro.Em2s.Identity;
using SerilogTraceListener;
using FeatureManagementConstants = FendaVia.Em2s.FeatureManagementConstants;
using IServiceProvider = System.IServiceProvider;
using IRabbitMqBusFactoryConfigurator = MassTransit.IRabbitMqBusFactoryConfigurator;

namespace Lordetro.Em2s.Application.Foundation
{
    [ExcludeFromCodeCoverage]
    public static partial class Em2sApplicationExtensions
    {
        /// <summary>
        /// Boolean configuration key read by both UseEm2sHttpSys and UseEm2sPathBase, so one
        /// setting decides the server and whether the URL prefix is applied in the pipeline.
        /// </summary>
        const string HttpSysConfigurationKey = "Hosting:UseHttpSys";

        /// <summary>
        /// Switches the web host to HTTP.sys only on Windows and only when the flag is true; in
        /// every other case the builder is returned with its default server untouched.
        /// </summary>
        internal static IWebHostBuilder UseEm2sHttpSys(this IWebHostBuilder webBuilder, IConfiguration configuration)
        {
            // A missing key gives false, so HTTP.sys is opt-in.
            var useHttpSys = configuration.GetValue<bool>(HttpSysConfigurationKey);

            // Code below may look strange but we have to check the OS twice: first UseHttpSys*() method body is a no-op
            // on unsupported OSes so we have to check OS here; second the method can fail later if it is called on
            // something completely unsupported (Linux or macOS) so we have to check the OS before calling the method.
            if (OperatingSystem.IsWindows() && useHttpSys)
                webBuilder.UseHttpSys();
            return webBuilder;
        }

        /// <summary>
        /// Prefix that selects SignalR hub requests. StartsWithSegments matches whole segments, so
        /// /hubs and /hubs/chat qualify but /hubsx does not.
        /// </summary>
        static readonly PathString HubsBaseUrl = (PathString)"/hubs";

        const string SwaggerUiPath = "/swagger.public";
        // {documentName} is the placeholder used when registering the OpenAPI documents.
        // Do not change that value.
        const string SwaggerDocumentPath = "/swagger.public/{documentName}/swagger.json";
        /// <summary>
        /// Upper bound handed to OData's SetMaxTop, so a $top above one million is refused by
        /// OData's query validation.
        /// </summary>
        const int OdataMaxTop = 1000000;
        /// <summary>
        /// Key shared by the security scheme appended in AddEm2sSwagger and the dictionary lookup
        /// in UseEm2sSwaggerUI's PostProcess; the lookup throws if the two keys ever differ.
        /// </summary>
        const string OAuthSecuritySchemeKey = "oauth2";

        /// <summary>
        /// Runs once, before the first use of any member of this class, so the handler is
        /// registered before any setup code here executes. The local handler gives each trace
        /// source it is handed a Serilog listener named after that source and opens the source's
        /// switch.
        /// </summary>
        static Em2sApplicationExtensions()
        {
            TraceSourceExtensions.RegisterTraceSourceCreationHandler(TraceSourceCreationHandler);

            static void TraceSourceCreationHandler(TraceSource traceSource)
            {
                var listener = new SerilogTraceListener.SerilogTraceListener(traceSource.Name);
                traceSource.Listeners.Add(listener);
                // SourceLevels.All lets every event through the switch, so any filtering happens
                // on the Serilog side rather than at the trace source.
                traceSource.Switch.Level = SourceLevels.All;
            }
        }

        /// <summary>
        /// Applies Hosting:UrlPrefix through UsePathBase unless HTTP.sys is active on Windows; an
        /// empty or missing prefix adds nothing. For example, a prefix of /app turns a request for
        /// /app/api/x into PathBase /app and Path /api/x, which is what routing and the /swagger
        /// redirect later see.
        /// </summary>
        internal static IApplicationBuilder UseEm2sPathBase(this IApplicationBuilder app, IConfiguration configuration)
        {
            var useHttpSys = configuration.GetValue<bool>(HttpSysConfigurationKey);

            var urlPrefixConfigValue = configuration.GetValue<string>("Hosting:UrlPrefix");
            // A nullable PathString keeps "not configured" distinct from an empty path.
            var urlPrefix = string.IsNullOrEmpty(urlPrefixConfigValue) ? default(PathString?) : new PathString(urlPrefixConfigValue);

            // With HTTP.sys on Windows the prefix is not applied here; on any other OS, or with
            // the flag off, it is.
            if (!OperatingSystem.IsWindows() || !useHttpSys)
            {
                if (urlPrefix != null)
                {
                    app.UsePathBase(urlPrefix.GetValueOrDefault());
                }
            }
            return app;
        }



        /// <summary>
        /// Builds the request pipeline. Middleware runs in registration order, so the sequence is
        /// significant: the exception handler and request logging wrap everything after them,
        /// authentication comes before the user-dependent middlewares, and UseRouting,
        /// UseAuthorization and UseEndpoints follow the order ASP.NET Core requires for endpoint
        /// authorization.
        /// </summary>
        public static IApplicationBuilder ConfigureEm2sApplication(this IApplicationBuilder app, IWebHostEnvironment env)
        {
            var configuration = app.ApplicationServices.GetService<IConfiguration>();

            if (env.IsDevelopment())
            {
                app.UseDeveloperExceptionPage();
            }

            // Placed first, so later middleware, request logging included, sees the scheme and
            // client address rewritten from the proxy headers.
            app.UseForwardedHeaders();

            // Passing IsDevelopment makes the JSON error body carry full exception text only in
            // development.
            app.ConfigureExceptionHandler(env.IsDevelopment());

            // The enricher runs when the request completes, so the user set by the authentication
            // middleware further down is already available; a missing name is logged as ?.
            app.UseSerilogRequestLogging(o =>
            {
                o.GetLevel = GetLoggingLevel;
                o.EnrichDiagnosticContext = (context, httpContext) => { context.Set("User", httpContext.User?.Identity?.Name ?? "?"); };
            });

            // Placed before Swagger and routing, so both see the path with the prefix already
            // moved into PathBase.
            app.UseEm2sPathBase(configuration);

            // Modules get a hook here, ahead of Swagger and authentication, so anything they add
            // runs before those middlewares.
            app.PreConfigureApplicationPipelineOnModules();

            app.UseEm2sSwaggerUI(configuration);

            // The hub-only branch runs before UseAuthentication, so whatever it sets on hub
            // requests is in place when authentication executes.
            app.UseAuthenticationWithSignalR();

            app.UseAuthentication();


            // These run after authentication, so HttpContext.User is already populated for them.
            app.UseMiddleware<LogUsernameMiddleware>();
            app.UseMiddleware<UserAuthorizationInfoMiddleware>();

            // The cache middleware is added only when the CurrentUserProfilesByNodeCache feature
            // is on. The decision is made while the pipeline is built, so toggling the feature
            // takes effect only when the pipeline is built again.
            configuration.IfFeatureIsEnabled("CurrentUserProfilesByNodeCache", () =>
            {
                app.ApplicationServices.GetRequiredService<ILogger<Em2sStartup>>().LogInformation("CurrentUserProfilesByNodeCacheMiddleware feature enabled");
                app.UseMiddleware<CurrentUserProfilesByNodeCacheMiddleware>();
            });

            app.UseMiddleware<ThreadPrincipalMiddleware>();
            app.UseMiddleware<RequestCultureMiddleware>();
            // Placed before UseRouting, so it runs for every request that reaches this point,
            // health checks included; requests answered by the Swagger middlewares above stop
            // earlier.
            app.UseMiddleware<RuntimeHealthChecker>();


            app.UseRouting();

            app.UseOpenTelemetryPrometheusScrapingEndpoint();

            app.UseAuthorization();

            app.UseEndpoints(endpoints =>
            {
                // The health endpoint is mapped without RequireAuthorization, unlike the
                // controllers below.
                endpoints.MapHealthChecks("health");

                endpoints.MapControllers().RequireAuthorization();

                // Module endpoints must be mapped before MapInvalidApiRoutesTo404, which inspects
                // only the endpoints already in the data sources when it runs.
                endpoints.MapEndpointsOnModules();


                // Added after all other mappings, so its prefixes are computed from every endpoint
                // above. Being fallbacks, these routes match only when no other endpoint does.
                endpoints.MapInvalidApiRoutesTo404();

                endpoints.MapInvalidSwaggerRequests();

            });

            // Runs after UseEndpoints, so any middleware that modules add here sees only requests
            // that no endpoint answered.
            app.UseEm2s(env);

            // Runs once, against the root application services, after the whole pipeline is
            // described.
            app.ConfigureAuthorizationOnModules();

            return app;
        }

        /// <summary>
        /// Replaces the default error response with a small JSON object. The error field holds the
        /// exception message; detail and innerDetail hold ToString output in detailed mode and the
        /// literal -- otherwise, and innerDetail is null in detailed mode when there is no inner
        /// exception. The logger is looked up per failure with GetService, so logging is skipped
        /// when none is registered.
        /// </summary>
        internal static void ConfigureExceptionHandler(this IApplicationBuilder app, bool detailedMode = false)
        {
            app.UseExceptionHandler(a => a.Run(async context =>
            {
                var logger = app.ApplicationServices.GetService<ILogger<Em2sStartup>>();
                // The exception handler middleware puts this feature on the context before
                // invoking the handler, so Error is the exception thrown further down the
                // pipeline.
                var exception = context.Features.Get<IExceptionHandlerPathFeature>().Error;
                logger?.LogError(exception, "Error logged from the Exception handler");

                var result = JsonSerializer.Serialize(new { error = exception.Message, detail = detailedMode ? exception.ToString() : "--", innerDetail = detailedMode ? exception.InnerException?.ToString() : "--" });

                context.Response.ContentType = "application/json";
                await context.Response.WriteAsync(result);
            }));
        }

        /// <summary>
        /// UseWhen forks a branch that rejoins the main pipeline. Hub requests pass through the
        /// extractor and then continue; all other requests skip it.
        /// </summary>
        internal static IApplicationBuilder UseAuthenticationWithSignalR(this IApplicationBuilder app)
        {
            app.UseWhen(context => context.Request.Path.StartsWithSegments(HubsBaseUrl), appContext =>
            {
                appContext.UseMiddleware<SignalrAccessTokenQueryExtractorMiddleware>();
            });
            return app;
        }

        /// <summary>
        /// Picks the Serilog level for each completed request. An exception gives Error, and a
        /// duration of 1000 ms or more gives Warning; otherwise paths containing /api/ log at
        /// Information and everything else at Verbose. For example, a 1500 ms call to /api/x logs
        /// as Warning, a 20 ms call to /api/x as Information, and a 20 ms call to /health as
        /// Verbose.
        /// </summary>
        static LogEventLevel GetLoggingLevel(HttpContext context, double durationInMs, Exception exception)
        {
            if (exception != null)
            {
                return LogEventLevel.Error;
            }

            if (durationInMs >= 1000)
            {
                return LogEventLevel.Warning;
            }

            // Contains matches /api/ anywhere in the path, so /modules/api/x counts as an API
            // call, while /api alone, without a trailing slash, does not.
            return context.Request.Path.ToString().Contains("/api/") ? LogEventLevel.Information : LogEventLevel.Verbose;
        }

        /// <summary>
        /// Takes the first non-empty segment of every route pattern mapped so far, drops
        /// duplicates, and maps a fallback under each one that answers 404 with an empty body. For
        /// example, the patterns api/alarms/{id} and api/nodes give the single prefix api and the
        /// fallback api/{*all}, so an unknown /api/... URL gets 404 instead of falling through to
        /// later middleware.
        /// </summary>
        static void MapInvalidApiRoutesTo404(this IEndpointRouteBuilder endpoints)
        {
            // ToArray fixes the list of prefixes before MapFallback starts adding endpoints, so
            // the loop works on a stable set.
            foreach (var id in endpoints.DataSources.SelectMany(ds => ds.Endpoints.OfType<RouteEndpoint>().Select(re => re.RoutePattern.RawText.Split('/')
                .First(segment => !string.IsNullOrEmpty(segment)))).Distinct().ToArray())
            {
                endpoints.MapFallback(id + "/{*all}", context =>
                {
                    context.Response.StatusCode = StatusCodes.Status404NotFound;
                    return Task.CompletedTask;
                });
            }
        }

        /// <summary>
        /// Redirects requests under /swagger/{*all} that match no endpoint to the Swagger UI at /swagger
        /// </summary>
        static void MapInvalidSwaggerRequests(this IEndpointRouteBuilder endpoints)
        {
            // PathBase is prepended so that, with a URL prefix from UseEm2sPathBase, the redirect
            // stays under that prefix, for example /app/swagger.
            endpoints.MapFallback("/swagger/{*all}", context =>
            {
                context.Response.Redirect(context.Request.PathBase + "/swagger");
                return Task.CompletedTask;
            });

        }

        /// <summary>
        /// Serves the public OpenAPI JSON documents. The settings start with SwaggerDocumentPath,
        /// and the caller's callback may change them. If the final path has no {documentName}
        /// placeholder, one middleware serves settings.DocumentName at that path. Otherwise one
        /// middleware is added per public registration with the name substituted, so a document
        /// named public.v1 is served at /swagger.public/public.v1/swagger.json. All of these
        /// middlewares share one settings instance.
        /// </summary>
        public static IApplicationBuilder UseOpenApiForPublicApi(this IApplicationBuilder app, Action<OpenApiDocumentMiddlewareSettings> configure = null)
        {
            var settings = new OpenApiDocumentMiddlewareSettings { Path = SwaggerDocumentPath };
            if (configure != null)
            {
                configure(settings);
            }

            if (!settings.Path.Contains("{documentName}"))
            {
                return app.UseMiddleware<OpenApiPublicDocumentMiddleware>(settings.DocumentName, settings.Path, settings);
            }

            // Resolving an IEnumerable always succeeds; with no public registrations the sequence
            // is empty and no middleware is added.
            var documents = app.ApplicationServices.GetRequiredService<IEnumerable<OpenApiPublicDocumentRegistration>>();
            foreach (var document in documents)
            {
                app = app.UseMiddleware<OpenApiPublicDocumentMiddleware>(document.DocumentName, settings.Path.Replace("{documentName}", document.DocumentName), settings);
            }

            return app;
        }

        /// <summary>
        /// Hosts a second Swagger UI under /swagger.public by wiring NSwag's UI middlewares by
        /// hand, after finding them by name in the NSwag assembly; a type that cannot be found
        /// stops startup with NotSupportedException. A redirect middleware handles the base path,
        /// an index middleware serves index.html from the embedded template, a file server serves
        /// the other embedded assets, and then the routes are filled in.
        /// </summary>
        public static IApplicationBuilder UseSwaggerUiForPublicApi(this IApplicationBuilder app, Action<SwaggerUiSettings> configure = null)
        {
            var settings = new SwaggerUiSettings();
            settings.Path = SwaggerUiPath;
            settings.DocumentPath = SwaggerDocumentPath;

            if (configure != null)
                configure(settings);

            var redirectToIndexMiddlewareType = typeof(Microsoft.AspNetCore.Builder.NSwagApplicationBuilderExtensions).Assembly.GetType("NSwag.AspNetCore.Middlewares.RedirectToIndexMiddleware");
            if (redirectToIndexMiddlewareType == null)
                throw new NotSupportedException("Cannot found type NSwag.AspNetCore.Middlewares.RedirectToIndexMiddleware. Please go and see recent updates of https://github.com/RicoSuter/NSwag/tree/a099ebc0f032d98cf52de3cb4720475790c83a0f/src/NSwag.AspNetCore/Middlewares to update code");

            var swaggerUiIndexMiddlewareType = typeof(Microsoft.AspNetCore.Builder.NSwagApplicationBuilderExtensions).Assembly.GetType("NSwag.AspNetCore.Middlewares.SwaggerUiIndexMiddleware");
            if (swaggerUiIndexMiddlewareType == null)
                throw new NotSupportedException("Cannot found type NSwag.AspNetCore.Middlewares.SwaggerUiIndexMiddleware. Please go and see recent updates of https://github.com/RicoSuter/NSwag/tree/a099ebc0f032d98cf52de3cb4720475790c83a0f/src/NSwag.AspNetCore/Middlewares to update code");

            // UseMiddleware passes these arrays as extra constructor arguments next to services
            // from the container, so a mismatch with the NSwag constructors surfaces when the
            // pipeline is built.
            app.UseMiddleware(redirectToIndexMiddlewareType, new object[] { SwaggerUiPath, string.Empty, settings.TransformToExternalPath });
            // The index middleware receives the settings object itself and the name of the
            // embedded index.html resource; the SwaggerRoutes filled in below live on that same
            // object.
            app.UseMiddleware(swaggerUiIndexMiddlewareType, new object[] { SwaggerUiPath + "/index.html", settings, "NSwag.AspNetCore.SwaggerUi.index.html" });

            // Serves the remaining UI assets embedded in the NSwag assembly under the same
            // /swagger.public path.
            var options = new FileServerOptions
            {
                RequestPath = new PathString(SwaggerUiPath),
                FileProvider = new EmbeddedFileProvider(typeof(Microsoft.AspNetCore.Builder.NSwagApplicationBuilderExtensions).GetTypeInfo().Assembly, "NSwag.AspNetCore.SwaggerUi")
            };

            app.UseFileServer(options);

            var documents = app.ApplicationServices.GetRequiredService<IEnumerable<OpenApiPublicDocumentRegistration>>();
            // Routes are rebuilt from the registrations, one per public document, each pointing at
            // the path the JSON middleware serves: a document named public.v1 gets
            // /swagger.public/public.v1/swagger.json.
            settings.SwaggerRoutes.Clear();
            foreach (var doc in documents)
            {
                var route = SwaggerDocumentPath.Replace("{documentName}", doc.DocumentName);
                settings.SwaggerRoutes.Add(new SwaggerUiRoute(doc.DocumentName, route));
            }

            return app;
        }



        /// <summary>
        /// Sets the process-wide text geometry services. It then asks each registered module that
        /// implements IRuntimeModule, in registration order, to add its own pipeline steps, handing
        /// each module a fresh ApplicationPipelineConfigurationContext.
        /// </summary>
        public static IApplicationBuilder UseEm2s(this IApplicationBuilder app, IHostEnvironment env)
        {
            // A static assignment, so the value is global state shared by every reader of
            // TextGeometryServiceProvider.Instance.
            TextGeometryServiceProvider.Instance = new NetTopologySuiteTextGeometryServices();

            // RegisteredModules is the singleton added in Initialize, so this requires AddEm2s to
            // have run on the service collection.
            foreach (var module in app.ApplicationServices.GetService<RegisteredModules>().Select(a => a.Instance).OfType<IRuntimeModule>())
            {
                module.ConfigurePipeline(new ApplicationPipelineConfigurationContext(app, env));
            }

            return app;
        }

        /// <summary>
        /// NSwag document middleware that builds its document from the public registrations.
        /// GenerateDocumentAsync asks the nested provider for its document name, replaces the
        /// server list with one entry computed from the incoming request, and then runs the
        /// PostProcess callback from the settings.
        /// </summary>
        class OpenApiPublicDocumentMiddleware : NSwag.AspNetCore.Middlewares.OpenApiDocumentMiddleware
        {
            /// <summary>
            /// Resolved once per process by reflection; the NSwag helper computes a server URL from
            /// a request.
            /// </summary>
            static readonly MethodInfo HttpRequestExtensionGetServerUrlMethod;

            readonly OpenApiPublicDocumentProvider documentProvider;
            readonly string documentName;
            readonly OpenApiDocumentMiddlewareSettings settings;

            /// <summary>
            /// A missing type or method throws here. That surfaces as a TypeInitializationException
            /// the first time the middleware type is used, which happens while the pipeline is
            /// built.
            /// </summary>
            static OpenApiPublicDocumentMiddleware()
            {
                HttpRequestExtensionGetServerUrlMethod = typeof(Microsoft.AspNetCore.Builder.NSwagApplicationBuilderExtensions).Assembly.GetType("NSwag.AspNetCore.HttpRequestExtension")?.GetMethod("GetServerUrl");
                if (HttpRequestExtensionGetServerUrlMethod == null)
                    throw new NotSupportedException("Method GetServerUrl of class NSwag.AspNetCore.HttpRequestExtension not found. Please go and see recent updates of https://github.com/RicoSuter/NSwag/blob/a099ebc0f032d98cf52de3cb4720475790c83a0f/src/NSwag.AspNetCore/HttpRequestExtension.cs to update code");
            }

            public OpenApiPublicDocumentMiddleware(RequestDelegate nextDelegate, IServiceProvider serviceProvider, string documentName, string path, OpenApiDocumentMiddlewareSettings settings)
                : base(nextDelegate, serviceProvider, documentName, path, settings)
            {
                this.documentName = documentName;
                // Each middleware instance builds its own provider, which reads all public
                // registrations, not just this document's.
                var documents = serviceProvider.GetService<IEnumerable<OpenApiPublicDocumentRegistration>>();
                documentProvider = new OpenApiPublicDocumentProvider(serviceProvider, documents);
                this.settings = settings;
            }

            protected override async Task<NSwag.OpenApiDocument> GenerateDocumentAsync(HttpContext context)
            {
                var document = await documentProvider.GenerateAsync(documentName);

                // Clearing first leaves exactly one server, so the document lists only the URL
                // derived from this request.
                document.Servers.Clear();
                document.Servers.Add(new NSwag.OpenApiServer
                                     {
                                         Url = (string)HttpRequestExtensionGetServerUrlMethod.Invoke(null, new object[] { context.Request })
                                     });

                // PostProcess runs last, after the server entry is set; UseEm2sSwaggerUI uses it
                // to fill in the OAuth URLs from the per-request authority.
                settings.PostProcess?.Invoke(document, context.Request);
                return document;
            }

            /// <summary>
            /// Generates one document on demand from the registration with the matching name. It
            /// does this by passing the service provider to NSwag's ASP.NET Core generator with
            /// that registration's settings.
            /// </summary>
            class OpenApiPublicDocumentProvider : NSwag.Generation.IOpenApiDocumentGenerator
            {
                readonly IServiceProvider serviceProvider;
                readonly IEnumerable<OpenApiDocumentRegistration> documents;

                public OpenApiPublicDocumentProvider(IServiceProvider serviceProvider, IEnumerable<OpenApiPublicDocumentRegistration> documents)
                {
                    this.serviceProvider = serviceProvider ?? throw new ArgumentNullException(nameof(serviceProvider));
                    this.documents = documents ?? throw new ArgumentNullException(nameof(documents));
                }

                public Task<NSwag.OpenApiDocument> GenerateAsync(string documentName)
                {
                    ArgumentNullException.ThrowIfNull(documentName);

                    // A duplicate name anywhere in the set fails the call, even when the requested
                    // name is unique: registrations a, a and b make a request for b throw
                    // ArgumentException. This also guarantees that the SingleOrDefault below never
                    // sees two matches.
                    foreach (var sameNameDocuments in documents.GroupBy(d => d.DocumentName))
                    {
                        if (sameNameDocuments.Count() > 1)
                        {
                            throw new ArgumentException("The OpenAPI/Swagger document '" + sameNameDocuments.Key + "' registered multiple times: Explicitly set the DocumentName property in AddSwaggerDocument() or AddOpenApiDocument().");
                        }
                    }

                    var registration = documents.SingleOrDefault(d => d.DocumentName == documentName);
                    // An unknown name and a registration without settings both end in
                    // InvalidOperationException.
                    if (registration?.Settings == null)
                    {
                        throw new InvalidOperationException("No registered OpenAPI/Swagger document found for the document name '" + documentName + "'. Add with the AddSwagger()/AddOpenApi() methods in ConfigureServices().");
                    }

                    var generator = new NSwag.Generation.AspNetCore.AspNetCoreOpenApiDocumentGenerator(registration.Settings);
                    return generator.GenerateAsync(serviceProvider);
                }
            }
        }

        /// <summary>
        /// Delegates to the IServiceProvider overload, using the root application services.
        /// </summary>
        internal static IApplicationBuilder ConfigureAuthorizationOnModules(this IApplicationBuilder app)
        {

            app.ApplicationServices.ConfigureAuthorizationOnModules();
            return app;
        }

        /// <summary>
        /// Passes the shared IAuthorizationConfiguration to each module whose instance derives from
        /// ModuleBase, in registration order; other module instances are skipped. The module list
        /// is the ReadOnlyCollection registered in Initialize.
        /// </summary>
        internal static IServiceProvider ConfigureAuthorizationOnModules(this IServiceProvider serviceProvider)
        {
            var applicationModuleInfos = serviceProvider.GetRequiredService<ReadOnlyCollection<ApplicationModuleInfo>>();
            var config = serviceProvider.GetRequiredService<IAuthorizationConfiguration>();
            foreach (var module in applicationModuleInfos.Select(m => m.Instance).OfType<ModuleBase>())
            {
                module.ConfigureAuthorization(config);
            }

            return serviceProvider;
        }

        /// <summary>
        /// Entry point for service registration. The nested calls read inside out, so they run as
        /// ConfigureRuntime, SetupConfigurator, ConfigureBus, ConfigureSchedulerOptions,
        /// ConfigureLicensingOptions, ConfigureAcquisitionOptions, ConfigureTimeSeriesOptions and
        /// finally ConfigureAlarms. Each receives the same context and returns the collection to
        /// the next. Stateless-mode services follow, and the post-configure actions run last, so
        /// they see every registration above and can replace any of them.
        /// </summary>
        public static IServiceCollection AddEm2s(this IServiceCollection services, IConfiguration configuration, Action<Em2sRuntimeOptions> setupAction)
        {
            // Initialize runs setupAction and every module's Initialize, so all module
            // contributions are recorded before the steps below read them.
            var initializationContext = Initialize(services, configuration, setupAction);

            ConfigureAlarms(
                ConfigureTimeSeriesOptions(
                    ConfigureAcquisitionOptions(
                        ConfigureLicensingOptions(
                            ConfigureSchedulerOptions(
                                ConfigureBus(
                                    SetupConfigurator(
                                        ConfigureRuntime(
                                            services,
                                            initializationContext),
                                        initializationContext),
                                    initializationContext),
                                initializationContext),
                            initializationContext),
                        initializationContext),
                    initializationContext),
                initializationContext);

            // Runs after the chain, so any IHierarchyService registration made earlier in setup is
            // already present when Decorate is applied.
            AddStatelessModeServices(services, configuration);



            var postConfigureServicesActions = initializationContext.RuntimeOptions
                .PostConfigureServicesActions;
            // The actions run in the order they were added to the runtime options.
            foreach (var action in postConfigureServicesActions)
                action(services);
            return services;
        }

        /// <summary>
        /// The fallback registers default options when the bound configuration has no licence
        /// section, so IOptions&lt;LicenseOptions&gt;.Value is never null; the acquisition,
        /// scheduler and execution options below follow the same pattern.
        /// </summary>
        static IServiceCollection ConfigureLicensingOptions(this IServiceCollection services, InitializationContext context)
        {
            services.AddSingleton(Options.Create(context.RuntimeConfiguration.LicenseOptions ?? new LicenseOptions()));
            return services;
        }

        static IServiceCollection ConfigureAcquisitionOptions(this IServiceCollection services, InitializationContext context)
        {
            services.AddSingleton(Options.Create(context.RuntimeConfiguration.AcquisitionOptions ?? new AcquisitionOptions()));
            return services;
        }

        /// <summary>
        /// Registers the entity store options with the entity types the runtime options ask to
        /// load, copies ShutdownTimeout into HostOptions, and registers execution options, with
        /// defaults when none are configured.
        /// </summary>
        static IServiceCollection ConfigureRuntime(this IServiceCollection services, InitializationContext context)
        {
            services.AddSingleton<IOptions<RuntimeEntityStoreOptions>>(Options.Create(new RuntimeEntityStoreOptions { EntityTypesToLoad = context.RuntimeOptions.TypesToLoadInEntityStore }));


            // HostOptions.ShutdownTimeout bounds how long the host waits for hosted services to
            // stop.
            services.Configure<HostOptions>(opts => { opts.ShutdownTimeout = context.RuntimeConfiguration.ShutdownTimeout; });

            services.AddSingleton(Options.Create(context.RuntimeConfiguration.ExecutionOptions ?? new ExecutionOptions()));
            return services;
        }

        static IServiceCollection ConfigureSchedulerOptions(this IServiceCollection services, InitializationContext context)
        {
            services.AddSingleton(Options.Create(context.RuntimeConfiguration.SchedulerOptions ?? new SchedulerOptions()));
            return services;
        }

        /// <summary>
        /// Registers the DGML dump and time series manager options with defaults and binds
        /// ComputationOptions from its section. It then creates builders for the time series
        /// manager, the forecast data manager and data sample comments, passing each one to its
        /// optional configure action from the runtime options.
        /// </summary>
        static IServiceCollection ConfigureTimeSeriesOptions(this IServiceCollection services, InitializationContext context)
        {
            services.AddSingleton(Options.Create(context.RuntimeConfiguration.DumpGraphOptions ?? new DgmlOptions()));
            services.AddSingleton(Options.Create(context.RuntimeConfiguration.TimeSeriesOptions ?? new TimeSeriesManagerOptions()));
            // Bound with Configure, unlike the options above, so reloads of that section reach
            // IOptionsMonitor consumers.
            services.Configure<ComputationOptions>(context.Configuration.GetSection(ComputationOptions.Key));

            var timeSeriesManagerBuilder = services.UseTimeSeriesManager<RuntimeTimeSeriesManager>();
            context.RuntimeOptions.TimeSeriesRepositoryConfigureAction?.Invoke(timeSeriesManagerBuilder);

            var forecastDataManagerBuilder = services.UseTimeSeriesForecastManager<RuntimeTimeSeriesForecastDataManager>();
            context.RuntimeOptions.ForecastTimeSeriesRepositoryConfigureAction?.Invoke(forecastDataManagerBuilder);

            var commentManagerBuilder = services.AddDataSamplesComment();
            context.RuntimeOptions.TimeSeriesDataSamplesCommentRepositoryConfigureAction?.Invoke(commentManagerBuilder);

            return services;
        }

        /// <summary>
        /// Full service setup for the application host. The action passed to AddEm2s runs inside
        /// Initialize: it registers modules, invokes an Action&lt;Em2sRuntimeOptions&gt; that was
        /// added to the collection as an instance beforehand, builds the database context, and lets
        /// each IRuntimeModule set up its infrastructure. The method then adds HTTP, Swagger,
        /// identity, JSON and SignalR services, MVC with a replaced controller feature provider and
        /// OData, HttpClient defaults and forwarded-header options.
        /// </summary>
        public static IServiceCollection ConfigureEm2sServices(this IServiceCollection services, IConfiguration configuration)
        {
            services
                .AddEm2s(configuration, options =>
                {
                    options.ConfigureRuntime(_ => { });

                    var modules = ModulesInitializer.RegisterModules(options);

                    ((Action<Em2sRuntimeOptions>)services.FirstOrDefault(s => s.ServiceType == typeof(Action<Em2sRuntimeOptions>))?.ImplementationInstance)?.Invoke(options);

                    // Database settings are read after the caller's action, so a connection string
                    // name changed by that action is honoured.
                    var databaseContext = options.GetDatabaseInitialisationContext(configuration);
                    options.ConfigureDatabaseInfrastructure(databaseContext)
                           .ConfigureTimeSeriesRepositoryInfrastructure(databaseContext.Type);

                    // Uses the modules returned by RegisterModules above. This runs before
                    // Initialize calls each module's Initialize.
                    ConfigureInfrastructureOnModules(modules, databaseContext);
                })
                .AddHttpContextAccessor()
                .AddEm2sSwagger(configuration)
                .AddHttpForwarder()
                .AddEm2sIdentityResource(configuration)
                .AddMappedAuthoritySettings(configuration)
                .ConfigureOptions<JsonOptionsConfiguration>()
                .AddSignalR();


            // ConfigureMvcOnModules lets modules extend MVC before the controller feature provider
            // is swapped.
            services.AddMvc()
                    .ConfigureMvcOnModules(services)
                    .ConfigureApplicationPartManager(manager =>
                    {
                        //  Deregister existing ControllerFeatureProviders
                        var controllerFeatureProvider = manager.FeatureProviders
                                                               .OfType<IApplicationFeatureProvider<ControllerFeature>>()
                                                               .SingleOrDefault();
                        // SingleOrDefault throws if more than one provider is present. Once at
                        // most one has been removed, Em2sControllerFeatureProvider is the only
                        // provider left for the controller feature and alone decides which types
                        // count as controllers.
                        if (controllerFeatureProvider != null)
                        {
                            manager.FeatureProviders.Remove(controllerFeatureProvider);
                        }
                        //  Register PakEm2s ControllerFeatureProviders
                        manager.FeatureProviders.Add(new Em2sControllerFeatureProvider(configuration));
                    })
                    .AddControllersAsServices()
                    .AddOData(option => option.Select().Filter().Count().OrderBy().Expand().SetMaxTop(OdataMaxTop));

            // Applies to every HttpClient built through IHttpClientFactory: a retry resilience
            // handler with default HttpRetryStrategyOptions and, when enabled, the global proxy as
            // the primary handler.
            services.ConfigureHttpClientDefaults(builder => builder.AddEm2sResilienceHandler().AddGlobalProxyHandler(configuration));

            services.ConfigureForwardedHeadersOptions(configuration);

            return services;
        }

        /// <summary>
        /// Adds a resilience pipeline named Em2sDefault that holds only a retry strategy with the
        /// library defaults; no timeout or circuit breaker is added here.
        /// </summary>
        static IHttpClientBuilder AddEm2sResilienceHandler(this IHttpClientBuilder httpClientBuilder)
        {
            httpClientBuilder
                .AddResilienceHandler("Em2sDefault", builder => builder.AddRetry(new HttpRetryStrategyOptions()));
            return httpClientBuilder;
        }

        /// <summary>
        /// When the proxy is disabled, the builder is returned untouched. When enabled, each
        /// primary handler is an HttpClientHandler with a WebProxy on the configured host and port,
        /// and credentials are added only if both user and password are non-blank; a user with an
        /// empty password therefore gives an unauthenticated proxy.
        /// </summary>
        static IHttpClientBuilder AddGlobalProxyHandler(this IHttpClientBuilder httpClientBuilder, IConfiguration configuration)
        {
            var globalProxyOptions = new GlobalProxyOptions();
            // The options are bound once at registration, and the handler factories capture this
            // object, so later configuration changes do not alter the proxy.
            configuration.Bind(GlobalProxyOptions.Key, globalProxyOptions);

            if (!globalProxyOptions.Enabled)
            {
                return httpClientBuilder;
            }

            if (string.IsNullOrWhiteSpace(globalProxyOptions.User) || string.IsNullOrWhiteSpace(globalProxyOptions.Password))
            {
                httpClientBuilder.ConfigurePrimaryHttpMessageHandler(() =>
                                                                     {
                                                                         // BypassProxyOnLocal set to false sends local
                                                                         // addresses through the proxy as well.
                                                                         return new HttpClientHandler
                                                                                {
                                                                                    Proxy = new WebProxy(globalProxyOptions.Host, globalProxyOptions.Port)
                                                                                            {
                                                                                                BypassProxyOnLocal = false
                                                                                            },
                                                                                    UseProxy = true
                                                                                };
                                                                     });
            }
            else
            {
                httpClientBuilder.ConfigurePrimaryHttpMessageHandler(() =>
                                                                     {
                                                                         return new HttpClientHandler
                                                                                {
                                                                                    Proxy = new WebProxy(globalProxyOptions.Host, globalProxyOptions.Port)
                                                                                            {
                                                                                                BypassProxyOnLocal = false,
                                                                                                Credentials = new NetworkCredential(globalProxyOptions.User, globalProxyOptions.Password)
                                                                                            },
                                                                                    UseProxy = true
                                                                                };
                                                                     });
            }
            return httpClientBuilder;
        }

        /// <summary>
        /// Chooses the event bus transport from Bus:RabbitMq. When Enabled is true, the options are
        /// registered as a singleton unless one already exists, RabbitMQ becomes the transport, and
        /// modules get a chance to configure it; otherwise all events go through the internal bus.
        /// </summary>
        static void SetupBusIfEnabled(this Em2sEventBusOptions busOptions, IConfiguration configuration, IEnumerable<IRuntimeModule> initializedModules, IServiceCollection serviceCollection)
        {
            var rabbitMqOptions = GetRabbitMqOptions(configuration);

            if (rabbitMqOptions.Enabled)
            {
                serviceCollection.TryAddSingleton(rabbitMqOptions);

                busOptions.SetupTransport(s => { s.UseRabbitMq(rabbitMqOptions); });
                ApplyModuleSetupOnRabbitMqBus(busOptions, initializedModules);
            }
            else
            {
                busOptions.UseInternalBusForAllEvents();
            }
        }

        /// <summary>
        /// Builds one delegate that calls Setup on every module implementing
        /// IRabbitMqBusSetupModule, in module order, and registers it through a second
        /// SetupTransport call; with no such module, nothing is added. The delegate starts as a
        /// no-op so that += always has a target.
        /// </summary>
        static void ApplyModuleSetupOnRabbitMqBus(Em2sEventBusOptions busOptions, IEnumerable<IRuntimeModule> initializedModules)
        {
            var rabbitMqBusModules = initializedModules.OfType<IRabbitMqBusSetupModule>().ToArray();
            if (rabbitMqBusModules.Any())
            {
                Action<IRabbitMqBusFactoryConfigurator> setupRabbitMqBus = _ => { };
                foreach (var module in rabbitMqBusModules)
                {
                    // Each foreach iteration has its own module variable, so every lambda calls
                    // the module it was created for.
                    setupRabbitMqBus += (configurator) => { module.Setup(configurator); };
                }

                busOptions.SetupTransport(s => s.UseRabbitMq((configurator, _) => { setupRabbitMqBus(configurator); }, true));
            }
        }

        /// <summary>
        /// A missing section leaves a default-constructed RabbitMqOptions, so Enabled keeps its
        /// default value.
        /// </summary>
        static RabbitMqOptions GetRabbitMqOptions(IConfiguration configuration)
        {
            var rabbitMqOptions = new RabbitMqOptions();
            configuration.Bind("Bus:RabbitMq", rabbitMqOptions);
            return rabbitMqOptions;
        }

        /// <summary>
        /// Serves the main OpenAPI document and Swagger UI through NSwag, and the public ones as
        /// well when the PublicApi feature is on. Both sets use the same two local setup functions,
        /// so their OAuth configuration is identical.
        /// </summary>
        static IApplicationBuilder UseEm2sSwaggerUI(this IApplicationBuilder app, IConfiguration configuration)
        {
            void SetupSwaggerGenerationSettingsPostProcess(OpenApiDocumentMiddlewareSettings settings)
            {
                // Documents are cached per Host header because the server URL and OAuth endpoints
                // below depend on the request; a single cache entry would hand one host's URLs to
                // another.
                settings.CreateDocumentCacheKey = request => request.Host.ToString();

                settings.PostProcess = (document, request) =>
                {
                    // The authority is resolved per request and joined directly to
                    // connect/authorize and connect/token, so it has to end with a slash: an
                    // authority X/ gives X/connect/authorize and X/connect/token.
                    var authority = app.ApplicationServices
                                       .GetRequiredService<IIdentityAuthorityResolver>()
                                       .GetAuthority(request);
                    // Throws if the document has no oauth2 scheme; the scheme is added by the
                    // SecurityDefinitionAppender registered in AddEm2sSwagger under the same key.
                    var securityScheme = document.SecurityDefinitions[OAuthSecuritySchemeKey];
                    securityScheme.Flows.AuthorizationCode.AuthorizationUrl = $"{authority}connect/authorize";
                    securityScheme.Flows.AuthorizationCode.TokenUrl = $"{authority}connect/token";
                };
            }

            // The UI's OAuth client uses the authorization code flow with PKCE, the web client id
            // and the API resource scope from the identity application info.
            void SetupSwaggerUiGenerationSettings(SwaggerUiSettings options)
            {
                var identityApplicationInfo = configuration.GetIdentityApplicationInfo();
                options.OAuth2Client = new OAuth2ClientSettings
                                       {
                                           ClientId = identityApplicationInfo.WebClientId,
                                           UsePkceWithAuthorizationCodeGrant = true,
                                           Scopes =
                                           {
                                               identityApplicationInfo.ApiResourceScopeName
                                           }
                                       };
            }

            app.UseOpenApi(SetupSwaggerGenerationSettingsPostProcess)
               .UseSwaggerUi(SetupSwaggerUiGenerationSettings);

            if (configuration.IsFeatureEnabled("PublicApi"))
            {
                app.UseOpenApiForPublicApi(SetupSwaggerGenerationSettingsPostProcess)
                   .UseSwaggerUiForPublicApi(SetupSwaggerUiGenerationSettings);
            }

            return app;
        }

        /// <summary>
        /// Registers a document processor that appends an OAuth2 authorization-code scheme with two
        /// scopes, plus the em2s.application.unscoped OpenAPI document. PostProcess rebuilds that
        /// document's info with the product version. Operations are kept only when their controller
        /// is not PublicationController and carries no PublicApiControllerAttribute, so public API
        /// controllers are left out of this document.
        /// </summary>
        static IServiceCollection AddEm2sSwagger(this IServiceCollection services, IConfiguration configuration)
        {
            var identityApplicationInfo = configuration.GetIdentityApplicationInfo();
            // The scheme carries no authorize or token URL here; UseEm2sSwaggerUI fills both in
            // per request.
            services.AddSingleton<NSwag.Generation.Processors.IDocumentProcessor>(new NSwag.Generation.Processors.Security.SecurityDefinitionAppender(
                                                                                      OAuthSecuritySchemeKey,
                                                                                      [],
                                                                                      new NSwag.OpenApiSecurityScheme
                                                                                      {
                                                                                          Type = NSwag.OpenApiSecuritySchemeType.OAuth2,
                                                                                          Flow = NSwag.OpenApiOAuth2Flow.AccessCode,
                                                                                          Flows = new NSwag.OpenApiOAuthFlows
                                                                                                  {
                                                                                                      AuthorizationCode = new NSwag.OpenApiOAuthFlow
                                                                                                                          {
                                                                                                                              Scopes = new Dictionary<string, string>
                                                                                                                                       {
                                                                                                                                           [identityApplicationInfo
                                                                                                                                               .ApiResourceScopeName] = "Application scope",
                                                                                                                                           ["IdentityServerApi"] = "EM2S Identity API scope"
                                                                                                                                       }
                                                                                                                          }
                                                                                                  }
                                                                                      }));

            services.AddOpenApiDocument((settings) =>
            {
                settings.DocumentName = "em2s.application.unscoped";

                settings.PostProcess = (doc) =>
                {
                    doc.Info = new NSwag.OpenApiInfo
                               {
                                   Title = "EM2S Application (Unscoped)",
                                   Version = ApplicationVersionInfo.ProductVersion,
                                   Description = "Unscoped OpenAPI document.",
                                   Contact = new NSwag.OpenApiContact
                                             {
                                                 Name = "Documentation",
                                                 Url = "https://docs.example/platform/platform-technical/" + ApplicationVersionInfo.ProductVersion + "/index.html"
                                             }
                               };
                };

                // An operation is included only if every filter accepts it, so both conditions
                // must hold.
                settings.AddOperationFilter(ctx => ctx.ControllerType != typeof(PublicationController));
                settings.AddOperationFilter(ctx => ctx.ControllerType.GetCustomAttribute<PublicApiControllerAttribute>() == null);
            });
            return services;
        }

        /// <summary>
        /// When EnableCache is on, adds the configuration repository cache, using the Shared flag
        /// from the same options, and a health check named Configuration cache; otherwise nothing
        /// is registered.
        /// </summary>
        static IServiceCollection ConfigureConfigurationCache(this IServiceCollection services, Em2sRuntimeConfiguration runtimeConfiguration)
        {
            if (runtimeConfiguration.ConfigurationOptions.CacheOptions.EnableCache)
            {
                services
                    .AddConfigurationRepositoryCache(runtimeConfiguration.ConfigurationOptions.CacheOptions.Shared)
                    .AddHealthChecks()
                    .AddCheck<ConfigurationCacheHealthCheck>("Configuration cache");
            }

            return services;
        }

        /// <summary>
        /// Registers configuration versioning, repositories, metadata, form and tree services. Only
        /// the version manager's lifetime depends on stateless mode; everything else is a
        /// singleton.
        /// </summary>
        internal static IServiceCollection AddConfigurationServices(this IServiceCollection services, IConfiguration configuration)
        {
            if (configuration.IsStateless())
            {
                // Used in stateless mode to be able to increase version number while building new version
                services.AddTransient<IConfigurationVersionManager, ConfigurationVersionManager>();
            }
            else
            {
                services.AddSingleton<IConfigurationVersionManager, ConfigurationVersionManager>();
            }

            services.AddSingleton<ConfigurationVersionCache>();
            services.AddSingleton<IConfigurationApplication, RuntimeConfigurationApplication>();
            services.AddSingleton<IRootServiceProvider, RootServiceProvider>();
            services.AddSingleton<IAutoConfigurationEntitySavingContextFactory, AutoConfigurationEntitySavingContextFactory>();
            services.AddSingleton<IConfigurationRepositoryEntitySavingContextFactory, ConfigurationRepositoryEntitySavingContextFactory>();
            services.AddSingleton<IConfigurationRepositoryEntityCreationContextFactory, ConfigurationRepositoryEntityCreationContextFactory>();
            services.AddSingleton<IMetadataApplication, RuntimeExecutionApplication>();
            services.AddSingleton<IConfigurationRepositoriesFactory, ConfigurationRepositoriesFactory>();
            services.AddSingleton<IFormMetadataService, FormMetadataService>();
            services.AddSingleton<IConfigurationTreeService, ConfigurationTreeService>();

            services.AddSingleton(new ConfigurationApplicationConfiguration());
            return services;
        }

        /// <summary>
        /// Adds feature management with features from configuration
        /// </summary>
        internal static void AddEm2sFeatureManagement(this IServiceCollection services, IConfiguration configuration)
        {
            services.AddFeatureManagement(configuration.GetSection(FeatureManagementConstants.FeaturesSectionKey));
        }

        /// <summary>
        /// The licence info provider is a singleton, the checker filter is scoped, and the
        /// expiration watchdog is added through its own extension.
        /// </summary>
        internal static IServiceCollection AddLicensing(this IServiceCollection services)
        {
            services.AddSingleton<ILicenseInfoProvider, LicenseInfoProvider>();
            services.AddScoped<LicenseCheckerFilter>();
            services.AddLicenseExpirationWatchdog();
            return services;
        }

        /// <summary>
        /// Registers the runtime in one of two shapes. Stateless mode uses the Stateless
        /// implementations, registering the entity store and execution context per version through
        /// AddVersioned and several services as transient. Otherwise one Em2sRuntime backs both
        /// runtime interfaces, and IEntityStore and IExecutionContext come from transient factories
        /// that pick the instance for the current version. Both modes add the hosted service,
        /// health check, feature management, execution application and version-scope services.
        /// </summary>
        internal static IServiceCollection AddRuntime(this IServiceCollection services, IConfiguration configuration)
        {
            if (configuration.IsStateless())
            {
                services.AddSingleton<IEm2sRuntime, StatelessRuntime>()
                        .AddSingleton<IExecutionManager, StatelessExecutionManager>()
                        .AddSingleton<ITimeSeriesDependencyGraphFactory, StatelessTimeSeriesDependencyGraphFactory>()
                        .AddSingleton<StatelessTimeSeriesDependencyGraph>()

                        .AddVersioned<IEntityStore, StatelessEntityStore>()
                        .AddVersioned<IExecutionContext, StatelessExecutionContext>()

                        .AddTransient<IExecutionVersionManager, StatelessExecutionVersionManager>()
                        .AddTransient<IRuntimeVersionManager, StatelessRuntimeVersionManager>()

                        .AddTransient<HierarchyContentProviderFactory>()
                        .AddTransient<ISimulationManager, SimulationManager>()
                        .AddTransient<ITimeService, TimeService>();
            }
            else
            {
                services
                    .AddSingleton<IEm2sRuntimeInternal, Em2sRuntime>()
                    .AddSingleton<IEm2sRuntime>(sp => sp.GetRequiredService<IEm2sRuntimeInternal>())

                    .AddSingleton<IRuntimeVersionManager, RuntimeVersionManager>()

                    .AddSingleton<IExecutionManager, RuntimeExecutionManager>()
                    .AddSingleton<IExecutionVersionManager, ExecutionVersionManager>()
                    .AddSingleton<ISimulationManager, SimulationManager>()
                    .AddSingleton<ITimeService, TimeService>();

                services
                    .AddVersioned<ITimeSeriesDependencyGraphFactory, DefaultTimeSeriesDependencyGraphFactory>();

                // These are transient, so each resolution asks for the current version again and
                // can return a different versioned instance after the version changes.
                services.AddTransient<IRuntimeEntityStore, RuntimeEntityStore>();
                services.AddTransient<IEntityStore>(TransientEntityStoreFactory);
                services.AddTransient<IExecutionContext>(TransientExecutionContextFactory);
            }

            services.AddHostedService<Em2sHostedService>();

            services.AddHealthChecks()
                    .AddCheck<Em2sRuntimeHealthCheck>("EM2S Runtime");

            services.AddEm2sFeatureManagement(configuration);

            // Resolved through IExecutionApplication, so this interface returns that
            // registration's instance.
            services.AddSingleton<FendaVia.Em2s.IServiceProvider>(sp => sp.GetService<IExecutionApplication>());
            services.AddSingleton<IExecutionRepositoriesFactory, ExecutionRepositoriesFactory>();

            // The log wraps a TraceSource created through TraceSourceExtensions.Create, the same
            // extension the static constructor registers its handler with.
            services.AddSingleton(new ExecutionApplicationLog(TraceSourceExtensions.Create<ExecutionApplicationLog>()));
            services.AddSingleton<ISiteApplicationInstance, RuntimeExecutionApplication>();
            services.AddSingleton<IExecutionApplication, RuntimeExecutionApplication>();
            services.AddSingleton<IApplication, RuntimeExecutionApplication>();
            services.AddSingleton<ExecutionApplicationConfiguration>();

            services.AddSingleton<ApplicationStateStore>();

            services.AddVersionScopeServices();

            services.AddSingleton<IExecutionApplicationModuleManager, ExecutionApplicationModuleManager>();
            services.AddSingleton<IExecutionApplicationServiceManager, RuntimeExecutionApplicationServiceManager>();

            return services;
        }

        internal static IServiceCollection AddScheduler(this IServiceCollection services)
        {
            services.AddSingleton<ITaskInstanceFactory, TaskInstanceFactory>();
            services.AddSingleton<IRuntimeScheduler, RuntimeScheduler>();
            // Forwarding makes IScheduler and IRuntimeScheduler return the same RuntimeScheduler
            // instance.
            services.AddSingleton<IScheduler>(sp => sp.GetService<IRuntimeScheduler>());
            return services;
        }

        /// <summary>
        /// The data container manager and the compute synchronization are singletons shared across
        /// computations; compute managers, strategies and converters are transient.
        /// </summary>
        internal static IServiceCollection AddTimeSeries(this IServiceCollection services)
        {
            services.AddTransient<ITimeSeriesPurgeService, TimeSeriesPurgeService>();

            services.AddSingleton<TimeSeriesComputeSynchronization>();
            services.AddSingleton<ITimeSeriesDataContainerManager, TimeSeriesDataContainerManager>();

            services.AddTransient<IComputeManager, RuntimeComputeManager>();
            services.AddTransient<ITimeSeriesComputeStrategyFactory, TimeSeriesComputeStrategyFactory>();
            services.AddTransient<TimeSeriesSynchronizedComputationStrategy>();
            services.AddTransient<IFormattedDataSampleConverter, DefaultFormattedDataSampleConverter>();
            return services;
        }

        /// <summary>
        /// Names the telemetry resource after Em2s:ApplicationName, defaulting to EM2S. Metrics
        /// come from ConfigureEm2sMetrics; tracing covers incoming ASP.NET Core requests and
        /// outgoing HttpClient calls with the configured exporter. AddOpenTelemetry can be called
        /// more than once, and InitializeOpenTelemetryMetrics adds the module contributions to the
        /// same providers.
        /// </summary>
        internal static IServiceCollection AddEm2sOpenTelemetry(this IServiceCollection services, IConfiguration configuration)
        {
            var applicationName = configuration.GetValue<string>("Em2s:ApplicationName", "EM2S");

            services.AddOpenTelemetry()
                    .ConfigureResource(resource => resource.AddService(applicationName))
                    .WithMetrics(metrics => ConfigureEm2sMetrics(metrics, configuration))
                    .WithTracing(traces => traces.AddAspNetCoreInstrumentation()
                                                 .AddHttpClientInstrumentation()
                                                 .AddEm2sOpenTelemetryTracesExporter(configuration));
            return services;
        }

        /// <summary>
        /// SqlServer selects ConnectionStringName and UseSqlServer; any other database type selects
        /// PostGreConnectionStringName and UsePostgreSql. The connection string is captured in the
        /// delegate, so every DbContext configured with it uses the value read here.
        /// </summary>
        static InfrastructureInitializationContext GetDatabaseInitialisationContext(this Em2sRuntimeOptions options, IConfiguration configuration)
        {
            var databaseType = configuration.GetDatabaseType();
            var connectionString = configuration.GetConnectionString(databaseType == DatabaseType.SqlServer ? options.ConnectionStringName : options.PostGreConnectionStringName);

            Action<DbContextOptionsBuilder> configureDbContext = databaseType == DatabaseType.SqlServer
                ? opt => opt.UseSqlServer(connectionString)
                : opt => opt.UsePostgreSql(connectionString);

            return new InfrastructureInitializationContext(options.Services, options.Configuration, connectionString, databaseType, configureDbContext);
        }

        /// <summary>
        /// Only module instances implementing IRuntimeModule take part, in array order.
        /// </summary>
        static void ConfigureInfrastructureOnModules(ModuleDescriptor[] modules, InfrastructureInitializationContext context)
        {
            foreach (var module in modules.Select(m => m.Instance).OfType<IRuntimeModule>())
            {
                module.InitializeInfrastructure(context);
            }
        }

        /// <summary>
        /// The aggregator serves as IOptions&lt;AlarmManagerOptions&gt; and also feeds the
        /// AggregatorAlarmListener, so both see the same module-supplied alarm configuration; the
        /// alarm manager itself is transient.
        /// </summary>
        static IServiceCollection AddAlarms(this IServiceCollection services, DelegateConfigurableOptionsAggregator<RuntimeAlarmManagerOptions> aggregator)
        {
            aggregator.IsNotNull(nameof(aggregator));
            services.AddSingleton<IOptions<AlarmManagerOptions>>(aggregator);

            services.AddSingleton<IAlarmListener>(new AggregatorAlarmListener(aggregator));

            services.AddTransient<IAlarmManager, AlarmManager>();
            return services;
        }

        static IServiceCollection AddVersionScopeServices(this IServiceCollection services)
        {
            return services
                   .AddSingleton<IRuntimeExecutionContextManager, RuntimeExecutionContextManager>()
                   .AddSingleton<IRuntimeEntityStoreManager, RuntimeEntityStoreManager>()
                   .AddSingleton<IRuntimeVersionedServiceManager, RuntimeVersionedServiceManager>()
                   .AddSingleton<IRuntimeCurrentVersionManager, RuntimeCurrentVersionManager>()
                   .AddSingleton<IRuntimeScopeDisposer, RuntimeScopeDisposer>();
        }

        /// <summary>
        /// Flattens every module's ConfigureAlarmActions into one aggregator, in module order and
        /// then in action order.
        /// </summary>
        static void ConfigureAlarms(this IServiceCollection services, InitializationContext context)
        {
            var aggregator = new DelegateConfigurableOptionsAggregator<RuntimeAlarmManagerOptions>();

            foreach (var action in from c in context.InitializedModules.Contexts from action in c.Context.ConfigureAlarmActions select action)
            {
                aggregator.Add(DelegateConfigurableOptions.From(action));
            }

            services.AddAlarms(aggregator);
        }

        /// <summary>
        /// The callback first picks the transport, then lets the runtime options' BusSetupAction
        /// adjust the bus, and only then registers module event handlers, internal ones before
        /// external ones. Handler types are gathered from every module context in module order.
        /// </summary>
        static IServiceCollection ConfigureBus(this IServiceCollection services, InitializationContext context)
        {
            services.AddEm2sEventBus(em2sBusOptions =>
                             {
                                 em2sBusOptions.SetupBusIfEnabled(context.Configuration, context.InitializedModules.Contexts.Select(c => c.Module), services);
                                 context.RuntimeOptions.BusSetupAction?.Invoke(em2sBusOptions);

                                 // Register internal event handlers
                                 foreach (var internalEventHandler in context.InitializedModules.Contexts.SelectMany(a => a.Context.InternalEventHandlersTypes))
                                 {
                                     em2sBusOptions.AddInternalEventHandler(internalEventHandler);
                                 }

                                 // Register external event handlers
                                 foreach (var externalEventHandler in context.InitializedModules.Contexts.SelectMany(a => a.Context.ExternalEventHandlersTypes))
                                 {
                                     em2sBusOptions.AddEventHandler(externalEventHandler);
                                 }
                             });

            return services;
        }

        /// <summary>
        /// First stage of AddEm2s. It runs the caller's setup action on new runtime options and
        /// registers those options and the module lists. It binds the runtime configuration section
        /// and applies the optional RuntimeConfigurationAction on top. It initializes every module,
        /// merges their telemetry actions and creates the SiteApplication. The returned context
        /// carries all of this to the later configuration steps.
        /// </summary>
        static Em2sApplicationExtensions.InitializationContext Initialize(
            IServiceCollection services,
            IConfiguration configuration,
            Action<Em2sRuntimeOptions> setupAction)
        {
            services.AddModularity(configuration);

            var runtimeOptions = new Em2sRuntimeOptions(services, configuration);
            setupAction(runtimeOptions);

            // The same instance is registered under both the concrete type and
            // IEm2sRuntimeOptions.
            services.AddSingleton(runtimeOptions);
            services.AddSingleton<IEm2sRuntimeOptions>(runtimeOptions);

            // The module snapshot is taken after setupAction, so both the ApplicationModuleInfo
            // list and RegisteredModules contain exactly the modules registered by then.
            var applicationModuleInfos = runtimeOptions.ModuleRegistry.Modules.Select(m => new ApplicationModuleInfo(m.Name, m.Instance)).ToList();
            services.AddSingleton(new ReadOnlyCollection<ApplicationModuleInfo>(applicationModuleInfos));

            services.AddSingleton(new RegisteredModules(runtimeOptions.ModuleRegistry.Modules));
            services.AddSingleton<IFederatedModulesManifestProvider, FederatedModulesManifestProvider>();

            var runtimeConfiguration = new Em2sRuntimeConfiguration();
            // Binding fills the values present in the section; RuntimeConfigurationAction then
            // runs on top, so code overrides configuration. For example, a ShutdownTimeout from
            // configuration is replaced if the action sets one.
            configuration.Bind(Em2sRuntimeConfiguration.Key, runtimeConfiguration);
            runtimeOptions.RuntimeConfigurationAction?.Invoke(runtimeConfiguration);
            services.AddSingleton(runtimeConfiguration);

            // The same instance also answers IRuntimeApplicationInformation.
            services.AddSingleton<IRuntimeApplicationInformation>(runtimeConfiguration);

            var initializationModules = InitializeModules(services, configuration, runtimeOptions);

            InitializeOpenTelemetryMetrics(initializationModules);

            // A missing time zone falls back to UTC.
            var siteApplication = new SiteApplication(runtimeConfiguration.ApplicationId, runtimeConfiguration.ApplicationName, runtimeConfiguration.TimeZoneInfo ?? TimeZoneInfo.Utc);
            services.AddSingleton(siteApplication);

            return new InitializationContext(initializationModules, runtimeOptions, runtimeConfiguration, configuration, siteApplication);
        }

        /// <summary>
        /// Pairs each module with the context it filled during Initialize, in registration order.
        /// </summary>
        internal record InitializedModules(IReadOnlyCollection<(RuntimeInitializationContext Context, IRuntimeModule Module)> Contexts);

        internal record InitializationContext(InitializedModules InitializedModules, Em2sRuntimeOptions RuntimeOptions, Em2sRuntimeConfiguration RuntimeConfiguration, IConfiguration Configuration, SiteApplication Site);

        /// <summary>
        /// Combines every module's metrics and trace actions into one delegate each, starting from
        /// a no-op so that += always has a target. It applies them in module order through a single
        /// AddOpenTelemetry call, and returns early when there are no modules.
        /// </summary>
        static void InitializeOpenTelemetryMetrics(this InitializedModules initializationModules)
        {
            if (!initializationModules.Contexts.Any())
            {
                return;
            }

            // Every context was created with the same IServiceCollection in InitializeModules, so
            // the first context's collection is the one for all.
            var services = initializationModules.Contexts.First().Context.Services;

            Action<MeterProviderBuilder> configureMeterProvider = _ => { };
            Action<TracerProviderBuilder> configureTraceProvider = _ => { };
            foreach (var (context, _) in initializationModules.Contexts)
            {
                foreach (Action<MeterProviderBuilder> meterProviderAction in context.ConfigureMetricsActions)
                {
                    configureMeterProvider += meterProviderAction;
                }

                foreach (Action<TracerProviderBuilder> traceProviderAction in context.ConfigureTracesActions)
                {
                    configureTraceProvider += traceProviderAction;
                }
            }

            services
                .AddOpenTelemetry().WithMetrics(configureMeterProvider)
                .WithTracing(configureTraceProvider);
        }

        /// <summary>
        /// Calls Initialize on each registered module with its own new
        /// RuntimeInitializationContext; all contexts share the same services and configuration.
        /// The module and context pairs are kept in registration order for the later steps.
        /// </summary>
        static InitializedModules InitializeModules(IServiceCollection services, IConfiguration configuration, Em2sRuntimeOptions options)
        {
            var contexts = new List<(RuntimeInitializationContext context, IRuntimeModule module)>();

            foreach (var moduleRuntimeInfo in options.ModuleRegistry.Modules)
            {
                var runtimeContext = new RuntimeInitializationContext(services, configuration);

                moduleRuntimeInfo.Instance.Initialize(runtimeContext);

                contexts.Add((runtimeContext, moduleRuntimeInfo.Instance));
            }

            return new InitializedModules(contexts);
        }

        /// <summary>
        /// Registers the application context at three lifetimes: transient, per scope, and per
        /// version through AddVersioned.
        /// </summary>
        static IServiceCollection AddApplicationContext(this IServiceCollection services) =>
            services
                .AddTransient<IApplicationContext, ApplicationContext>()
                .AddScoped<IScopedApplicationContext, ScopedApplicationContext>()
                .AddVersioned<IVersionedApplicationContext, VersionedApplicationContext>();

        /// <summary>
        /// Returns the collection unchanged unless stateless mode is on. In stateless mode it adds
        /// the application contexts, a versioned hierarchy cache, the entity service and its cache,
        /// wraps IHierarchyService with StatelessHierarchyService, and registers a stateless
        /// compute options enricher.
        /// </summary>
        static IServiceCollection AddStatelessModeServices(this IServiceCollection services, IConfiguration configuration)
        {
            return configuration.IsStateless()
                ? services.AddApplicationContext()
                          .AddVersioned<HierarchyNodeCache>()
                          .AddSingleton<ConfigurationVersionRuntimeService>()
                          .AddTransient<IEntityService, EntityService>()
                          .AddSingleton<EntityServiceCache>()
                          .AddTransient<HierarchyContentProviderFactory>()
                          .Decorate<IHierarchyService, StatelessHierarchyService>()
                          .RegisterComputeOptionsBaseEnricher<StatelessComputeOptionsBaseEnricher>()
                : services;
        }

        static IServiceCollection AddStatelessConfigurationUserIdentityProvider(this IServiceCollection services)
        {
            return services
                   .AddTransient<IConfigurationUserIdentityProvider, StatelessConfigurationUserIdentityProvider>()
                   .AddScoped<IScopedConfigurationUserIdentityProvider, StatelessScopedConfigurationUserIdentityProvider>();
        }

        /// <summary>
        /// Registers configuration options and enforces the mode rules. Stateless mode requires
        /// Postgres, MultiUsersConfiguration true and the cache off, while non-stateless mode
        /// rejects Postgres; a violation throws ConfigurationErrorsException during registration.
        /// The user identity providers depend on the mode and the multi-user setting. The method
        /// then registers the extension service, the cache, the application configurations, and
        /// metadata built from all module types.
        /// </summary>
        static IServiceCollection SetupConfigurator(this IServiceCollection services, InitializationContext context)
        {
            // Falls back to default ConfigurationOptions when the section is absent.
            var configurationOptions = context.RuntimeConfiguration.ConfigurationOptions ?? new ConfigurationOptions();
            services.AddSingleton(Options.Create(configurationOptions));

            services.AddSingleton(Options.Create(configurationOptions.CacheOptions));
            var multiUsersConfiguration = configurationOptions.MultiUsersConfiguration;

            services.AddSingleton(new MultiUserConfigurationOptions { Enabled = multiUsersConfiguration });

            var databaseType = context.Configuration.GetDatabaseType();

            // For example, stateless with Postgres, MultiUsersConfiguration true and the cache off
            // passes; the same setup with SqlServer fails on the first check.
            if (context.Configuration.IsStateless())
            {
                if (databaseType != DatabaseType.Postgres)
                {
                    throw new ConfigurationErrorsException("In stateless mode you have to set DatabaseType to 'Postgres'");
                }

                if (!multiUsersConfiguration)
                {
                    throw new ConfigurationErrorsException("In stateless mode you have to set MultiUsersConfiguration option to true");
                }

                if (context.RuntimeConfiguration.ConfigurationOptions.CacheOptions.EnableCache)
                {
                    throw new ConfigurationErrorsException("In stateless mode you cannot use cache.");
                }

                AddStatelessConfigurationUserIdentityProvider(services);
            }
            else
            {
                if (databaseType == DatabaseType.Postgres)
                {
                    throw new ConfigurationErrorsException("You cannot set DatabaseType to 'Postgres' when stateless mode is disabled");
                }

                // With multiple users the runtime provider is transient for both interfaces; with
                // a single user the default provider is registered as a singleton.
                if (multiUsersConfiguration)
                {
                    services.AddTransient<IConfigurationUserIdentityProvider, RuntimeConfigurationUserIdentityProvider>();
                    services.AddTransient<IScopedConfigurationUserIdentityProvider, RuntimeConfigurationUserIdentityProvider>();
                }
                else
                {
                    services.AddSingleton<IConfigurationUserIdentityProvider, DefaultConfigurationUserIdentityProvider>();
                    services.AddSingleton<IScopedConfigurationUserIdentityProvider, DefaultConfigurationUserIdentityProvider>();
                }
            }

            // The user scope services are registered in every mode.
            services.AddScoped<IScopedConfigurationUserScope, ScopedConfigurationUserScope>();
            services.AddTransient<IConfigurationUserScope, ConfigurationUserScope>();

            // Created here rather than by the container, so GetAllRegisteredObjectTypes can fill
            // it with the modules' attached members before anything resolves it.
            var entityExtensionService = new RuntimeEntityExtensionService();
            services.AddSingleton<IEntityExtensionService>(entityExtensionService);

            services.AddSingleton<IEntityAdditionalInformationProvider, EntityAdditionalInformationProvider>();

            services.ConfigureConfigurationCache(context.RuntimeConfiguration);

            var configurationApplication = new ConfigurationApplicationConfiguration();
            // GetAllRegisteredObjectTypes fills both of these with singleton entity types after
            // they are registered, acting on the same instances the container hands out.
            var executionApplication = new ExecutionApplicationConfiguration(context.Site);

            services.AddSingleton(configurationApplication);
            services.AddSingleton(executionApplication);

            var allRegisteredObjectTypes = GetAllRegisteredObjectTypes(context, configurationApplication, executionApplication, entityExtensionService);

            // The metadata is built once from the final type list and shared under both the
            // concrete type and IModelMetadata.
            var cachedMetadata = new FendaVia.Em2s.Metadata.ModelMetadata(allRegisteredObjectTypes, false);
            services.AddSingleton(cachedMetadata);
            services.AddSingleton<IModelMetadata>(cachedMetadata);
            return services;
        }

        /// <summary>
        /// Walks the module contexts in order. It collects object types, skipping any whose
        /// assembly-qualified name is already listed; registers each singleton entity type with
        /// both application configurations; and hands attached properties, entities and scalar time
        /// series to the extension service. For example, modules listing X, Y and Y, Z give X, Y,
        /// Z. If no collected type is or derives from TaskTriggerConfigurationBase,
        /// ScheduledTaskTriggerConfiguration is appended.
        /// </summary>
        static List<Type> GetAllRegisteredObjectTypes(InitializationContext context,
                                                      ConfigurationApplicationConfiguration em2sConfiguration,
                                                      ExecutionApplicationConfiguration em2sExecutionApplication,
                                                      RuntimeEntityExtensionService entityExtensionService)
        {
            var allRegisteredObjectTypes = new List<Type>();
            foreach (var (moduleContext, _) in context.InitializedModules.Contexts)
            {
                foreach (var objectType in moduleContext.ObjectsType)
                {
                    // Types are kept in the order they first appear.
                    if (!allRegisteredObjectTypes.Any(t => t.AssemblyQualifiedName == objectType.AssemblyQualifiedName))
                    {
                        allRegisteredObjectTypes.Add(objectType);
                    }
                }

                foreach (var entityType in moduleContext.SingletonEntityTypes)
                {
                    em2sConfiguration.RegisterSingletonEntity(entityType);
                    em2sExecutionApplication.RegisterSingletonEntity(entityType);
                }

                entityExtensionService.RegisterAttachedProperties(moduleContext.AttachedProperties);
                entityExtensionService.RegisterAttachedEntities(moduleContext.AttachedEntities);
                entityExtensionService.RegisterAttachedScalarTimeSeries(moduleContext.AttachedScalarTimeSeries);
            }

            if (!allRegisteredObjectTypes.Any(type => typeof(TaskTriggerConfigurationBase).IsAssignableFrom(type)))
            {
                allRegisteredObjectTypes.Add(typeof(ScheduledTaskTriggerConfiguration));
            }

            return allRegisteredObjectTypes;
        }

        /// <summary>
        /// Throws NotSupportedInMinimalModeException in minimal mode. Otherwise, with no current
        /// version it resolves IRuntimeEntityStore, a new transient instance; with a version it
        /// returns the store that the entity store manager holds for that version.
        /// </summary>
        static IEntityStore TransientEntityStoreFactory(IServiceProvider sc)
        {
            if (sc.GetRuntimeMode() == RuntimeMode.Minimal)
            {
                throw new NotSupportedInMinimalModeException("You cannot resolve IEntityStore when application is running in minimal mode");
            }

            var currentVersion = sc.GetRequiredService<IRuntimeCurrentVersionManager>().GetCurrentVersion();
            return currentVersion == null ? sc.GetService<IRuntimeEntityStore>() : sc.GetRequiredService<IRuntimeEntityStoreManager>().GetEntityStore(currentVersion.Value);
        }

        /// <summary>
        /// Falls back to RuntimeExecutionContext.NullContext both when there is no current version
        /// and when the manager returns no context for it. Unlike the entity store factory, it does
        /// not check minimal mode.
        /// </summary>
        static IExecutionContext TransientExecutionContextFactory(IServiceProvider sc)
        {
            var currentVersion = sc.GetRequiredService<IRuntimeCurrentVersionManager>().GetCurrentVersion();
            return currentVersion == null ? RuntimeExecutionContext.NullContext : sc.GetRequiredService<IRuntimeExecutionContextManager>().GetExecutionContext(currentVersion.Value) ?? RuntimeExecutionContext.NullContext;
        }

    }
}
