/*
 * Decides which types MVC treats as controllers and adds a configuration-driven gate.
 * PopulateFeature scans every type-providing application part, runs each type through
 * IsController, and adds the accepted ones to the controller feature. A type tagged with
 * IsFeatureEnabledAttribute is only accepted when the configuration reports its named feature as
 * set.
 */
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ApplicationParts;
using Microsoft.AspNetCore.Mvc.Controllers;
using Microsoft.Extensions.Configuration;
using FendaVia.Em2s;
using Lordetro.Em2s.Application.Web;

namespace Lordetro.Em2s.Application.Foundation.Hosting
{
    [ExcludeFromCodeCoverage]
    internal class Em2sControllerFeatureProvider : IApplicationFeatureProvider<ControllerFeature>
    {
        private const string ControllerTypeNameSuffix = "Controller";
        private readonly IConfiguration configuration;

        public Em2sControllerFeatureProvider(IConfiguration configuration)
        {
            this.configuration = configuration;
        }
        public void PopulateFeature(IEnumerable<ApplicationPart> parts, ControllerFeature feature)
        {
            foreach (IApplicationPartTypeProvider part in parts.OfType<IApplicationPartTypeProvider>())
            {
                foreach (TypeInfo type in part.Types)
                {
                    // The Contains check keeps a type listed once even when several parts expose
                    // it.
                    if (IsController(type) && !feature.Controllers.Contains(type))
                    {
                        feature.Controllers.Add(type);
                    }
                }
            }
        }

        protected virtual bool IsController(TypeInfo typeInfo)
        {
            // Baseline test: the type must be a public, concrete class with no open generic
            // parameters and not marked NonController. It must also either end in a
            // case-insensitive "Controller" suffix or be marked with ControllerAttribute.
            var isController = typeInfo.IsClass
                 && !typeInfo.IsAbstract
                 && typeInfo.IsPublic
                 && !typeInfo.ContainsGenericParameters
                 && !typeInfo.IsDefined(typeof(NonControllerAttribute))
                 && (typeInfo.Name.EndsWith(ControllerTypeNameSuffix, StringComparison.OrdinalIgnoreCase)
                    || typeInfo.IsDefined(typeof(ControllerAttribute)));
            if (!isController)
            {
                return false;
            }

            if (!typeInfo.IsDefined(typeof(IsFeatureEnabledAttribute)))
            {
                return true;
            }

            IsFeatureEnabledAttribute featureFlag = typeInfo.GetCustomAttribute<IsFeatureEnabledAttribute>();
            // Starts true, so if IfFeatureIsEnabled invokes neither callback the controller is
            // kept. Otherwise the last callback invoked decides.
            bool shouldBeUsed = true;

            configuration.IfFeatureIsEnabled(
                featureName: featureFlag.FeatureName,
                actionIfFeatureIsSet: () => shouldBeUsed = true,
                actionIfFeatureIsNotSet: () => shouldBeUsed = false);

            return shouldBeUsed;
        }
    }
}
