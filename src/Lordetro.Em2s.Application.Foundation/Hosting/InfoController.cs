/*
 * Exposes diagnostic endpoints under api/em2s.platform/info: a version read-out, a configuration
 * debug view limited by Grant to the platform operator role, and an anonymous dump of the request
 * headers. The header dump shows real values only for headers in a fixed allow-list and replaces
 * every other value with a redaction marker. It writes the same pairs both to the plain-text
 * response and to a warning log entry.
 */
using System.Diagnostics.CodeAnalysis;
using System.Text;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.HttpOverrides;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Primitives;
using Microsoft.Net.Http.Headers;
using FendaVia.Em2s;
using Lordetro.Em2s.Application;
using Lordetro.Em2s.Application.Authorization;

namespace Lordetro.Em2s.Application.Foundation.Hosting
{
    [Route("api/em2s.platform/[controller]")]
    [ApiController]
    [ExcludeFromCodeCoverage]
    public class InfoController : ControllerBase
    {
        private const string Redacted = "[Redacted]";

        /// <summary>
        /// Case-insensitive, so "user-agent" and "User-Agent" both match. Besides standard request
        /// headers, it lists the forwarding headers, including the Original variants and the extra
        /// scheme, port and forwarded-for names. Anything absent here, such as Authorization or
        /// Cookie, is shown as redacted.
        /// </summary>
        private static readonly HashSet<string> AllowedRequestHeaders = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
            {
                HeaderNames.Accept,
                HeaderNames.AcceptCharset,
                HeaderNames.AcceptEncoding,
                HeaderNames.AcceptLanguage,
                HeaderNames.Allow,
                HeaderNames.CacheControl,
                HeaderNames.Connection,
                HeaderNames.ContentEncoding,
                HeaderNames.ContentLength,
                HeaderNames.ContentType,
                HeaderNames.Date,
                HeaderNames.DNT,
                HeaderNames.Expect,
                HeaderNames.Host,
                HeaderNames.MaxForwards,
                HeaderNames.Range,
                HeaderNames.SecWebSocketExtensions,
                HeaderNames.SecWebSocketVersion,
                HeaderNames.TE,
                HeaderNames.Trailer,
                HeaderNames.TransferEncoding,
                HeaderNames.Upgrade,
                HeaderNames.UserAgent,
                HeaderNames.Warning,
                HeaderNames.XRequestedWith,
                HeaderNames.XUACompatible,
                ForwardedHeadersDefaults.XForwardedForHeaderName,
                ForwardedHeadersDefaults.XForwardedHostHeaderName,
                ForwardedHeadersDefaults.XForwardedProtoHeaderName,
                ForwardedHeadersDefaults.XOriginalForHeaderName,
                ForwardedHeadersDefaults.XOriginalHostHeaderName,
                ForwardedHeadersDefaults.XOriginalProtoHeaderName,
                "X-Forwarded-Scheme",
                "X-Original-Scheme",
                "X-Forwarded-Port",
                "X-Original-Port",
                "X-Original-Forwarded-For",
            };

        private readonly ILogger<InfoController> logger;
        private readonly IConfiguration configuration;

        public InfoController(ILogger<InfoController> logger, IConfiguration configuration)
        {
            this.logger = logger;
            this.configuration = configuration;
        }

        [HttpGet("version")]
        public ActionResult GetVersion()
        {
            // Anonymous object, so the JSON body carries just the two version strings from
            // ApplicationVersionInfo.
            var version = new
            {
                FileVersion = ApplicationVersionInfo.FileVersion,
                ProductVersion = ApplicationVersionInfo.ProductVersion
            };

            return Ok(version);
        }

        [HttpGet("configuration-debug-view")]
        [Grant(PlatformRoles.PlatformOperator)]
        public ActionResult GetConfigurationDebugView()
        {
            // Uses an as-cast, so this relies on the injected IConfiguration being the
            // configuration root. GetDebugView lists every key with its value and the provider it
            // came from.
            string configurationDebugView = (this.configuration as IConfigurationRoot).GetDebugView();

            return Ok(configurationDebugView);
        }

        [HttpGet("headers")]
        [AllowAnonymous]
        public ActionResult GetHeaders()
        {
            var stringBuilder = new StringBuilder();
            // The list feeds the structured log entry while the builder forms the response body;
            // both get identical key/value pairs in request order.
            var list = new List<KeyValuePair<string, object>>();

            foreach (var header in this.HttpContext.Request.Headers)
            {
                if (AllowedRequestHeaders.Contains(header.Key))
                {
                    AddHeaderToList(list, stringBuilder, header.Key, header.Value);
                }
                else
                {
                    // The key is kept and only the value is hidden, e.g. "Cookie: [Redacted]", so
                    // callers still see which headers arrived.
                    AddHeaderToList(list, stringBuilder, header.Key, Redacted);
                }
            }

            logger.LogWarning("Request Headers: {RequestHeaders}", list);
            return Content(stringBuilder.ToString(), "text/plain");
        }

        private static void AddHeaderToList(List<KeyValuePair<string, object>> list, StringBuilder stringBuilder, string key, object value)
        {
            stringBuilder.Append(key);
            stringBuilder.Append(": ");
            // StringValues is appended through ToString, which joins multiple values with commas,
            // e.g. two Accept values become "text/html,application/json".
            stringBuilder.Append(value);
            stringBuilder.Append(Environment.NewLine);

            list.Add(new KeyValuePair<string, object>(key, value));
        }
    }
}
