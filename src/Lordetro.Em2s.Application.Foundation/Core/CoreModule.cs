/*
 * Registers the "Core" application module and configures it in one class that the host calls
 * through several overridden hooks, each of which calls its base implementation first.
 * OnInitialize does most of the work: it adds services to context.Services and passes option
 * callbacks to named features (Observability, Configurator, Scheduler, TimeSeries, Infrastructure,
 * Hierarchy, MessageBus, DataSources, Entities). The other hooks add roles and profiles, MVC
 * application parts, two SignalR hubs, entity icon classes and a documentation site.
 * OnVersionStarted uses a service that OnInitialize registers, so the two must stay in step. The
 * attributes name five module dependencies.
 */
using NetTopologySuite.Geometries;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Routing;
using Microsoft.Extensions.DependencyInjection;

namespace Lordetro.Em2s.Application.Foundation.Core;

using Lordetro.Em2s.Configuration.Services;
using Lordetro.Em2s.Application.Foundation.Monitoring.Acquisition;
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.ServiceModel.Publication;
using FendaVia.Em2s.Entities;
using FendaVia.Em2s.Execution;
using FendaVia.Em2s.Geography;
using FendaVia.Em2s.Runtime;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Em2s.TimeSeries.Sql;
using FendaVia.Em2s.Connectors.Em2sWebApi;

using Lordetro.Em2s.Application.Authorization;
using Lordetro.Em2s.Application.Audit;
using Lordetro.Em2s.Application.BuildingBlocks.Modularity;
using Lordetro.Em2s.Application.DataConnectors;
using Lordetro.Em2s.Application.DataPublication;
using Lordetro.Em2s.Application.Database;
using Lordetro.Em2s.Application.Entities;
using Lordetro.Em2s.Application.Entities.Templating;
using Lordetro.Em2s.Application.Foundation.Authorization;
using Lordetro.Em2s.Application.Foundation.Compute;
using Lordetro.Em2s.Application.Foundation.Configuration;
using Lordetro.Em2s.Application.Foundation.Core.Configuration;
using Lordetro.Em2s.Application.Foundation.Hosting;
using Lordetro.Em2s.Application.Foundation.Infrastructure;
using Lordetro.Em2s.Application.Foundation.Runtime;
using Lordetro.Em2s.Application.Foundation.Tasks;
using Lordetro.Em2s.Application.Hierarchy;
using Lordetro.Em2s.Application.Configurator;
using Lordetro.Em2s.Application.TimeSeries;
using Lordetro.Em2s.Application.Web.API;
using FendaVia.Em2s.Alarms;

using Lordetro.Em2s.Application.Foundation.MessageArea;
using Lordetro.Em2s.Application.Foundation.ModelMetadata;
using Lordetro.Em2s.Application.Foundation.UserManagement;
using Lordetro.Em2s.Application.MessageBus;
using Lordetro.Em2s.Application.DataSources;
using Lordetro.Em2s.Application.EntityComment;
using Lordetro.Em2s.Application.Notification;
using Lordetro.Em2s.Application.Scheduler;
using Lordetro.Em2s.Application.Observability;
using Lordetro.Em2s.Application.OpenApi;
using Lordetro.Em2s.Application.Web;
using FendaVia.Em2s.ComputeMethods;
using FendaVia.Em2s.ComputeMethods.Aggregation;
using FendaVia.Em2s.ComputeMethods.Calculator;
using FendaVia.Em2s.ComputeMethods.Standard;
using FendaVia.Em2s.ComputeMethods.State;
using FendaVia.Em2s.Traces;
using FendaVia.Em2s.Diagnostics.Metrics;
using FendaVia.Em2s.Metrics;
using OpenTelemetry.Metrics;
using OpenTelemetry.Trace;
using Lordetro.Em2s.Application.Infrastructure;

#region MODULE

/// <summary> Class <c>CoreModule</c>. </summary>
[ApplicationModule("Core")]
[ModuleDependency(typeof(WebApiModule))]
[ModuleDependency(typeof(BaseEntitiesModule))]
[ModuleDependency(typeof(DataConnectorsModule))]
[ModuleDependency(typeof(DataPublicationModule))]
[ModuleDependency(typeof(ConfigurationModule))]
[System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
internal class CoreModule(): ModuleBase
{
	/// <summary>
	/// Chains service registrations and feature callbacks. Several features are configured more
	/// than once: Configurator three times, and Scheduler and Infrastructure twice each. Each
	/// extension call on context.Services returns the collection, which is what lets the
	/// registrations chain.
	/// </summary>
	protected override void OnInitialize(RuntimeInitializationContext context)
	  {
		   // The base call runs before any of this module's registrations.
		   base.OnInitialize(context);
		   // Invokes the method that registers the core services
		   context.Services
				  .AddRuntime(context.Configuration)
				  .AddConfigurationServices(context.Configuration)
				  .AddAuthorizations(context.Configuration)
				  .AddHierarchyServices()
				  .AddUserManagement(context.Configuration)
				  .AddLicensing()
				  .AddScheduler()
                  .AddEm2sOpenTelemetry(context.Configuration)
                  .AddTimeSeries();

           context.Features.Observability(
               options =>
               {
                   // AddMeter and AddSource match meters and activity sources by exact name. A
                   // meter or source renamed elsewhere, for example away from "Em2s.Scheduler" or
                   // "Em2s.TimeSeries", is no longer collected, and nothing reports an error.
                   options.ConfigureMetrics(
                       provider =>
                           provider
                               .AddInstrumentation<ComputeManagerInstrumentation>()
                               .AddInstrumentation<SqlTimeSeriesPerformanceInstrumentation>()
                               .AddInstrumentation<SchedulerInstrumentations>()
                               .AddMeter("Em2s.ComputationManager")
                               .AddMeter("Em2s.Performance")
                               .AddMeter("Em2s.Scheduler"));

                   // Product traces are only configured here
                   options.ConfigureTraces<TimeSeriesActivitySourcePublisher>(provider =>
                       provider.AddSource("Em2s.TimeSeries"));
               });

           // Second batch of service registrations. AddSmtpServices and AddEntityComment receive
           // the configuration; the other calls take no arguments.
           context.Services
                  .AddAuditLog()
                  .AddDataScienceServices()
                  .AddMessageArea()
                  .AddSmtpServices(context.Configuration)
                  .AddPublicationServices()
                  .AddDefaultNotificationTemplate()
                  .AddEntityComment(context.Configuration)
                  .AddAcquisition();

          // Registers the audit log types for entity comments, whose services AddEntityComment
          // added above.
          context.RegisterEntityCommentAuditLogTypes();

          // Register the entities that are part of the module
          context.RegisterCoreEntities();

          // Register the startup tasks
          context.RegisterStartupTask<AbstractClassInMetadataChecker>();
          context.AddConfigurationDefaultValueProcessorMechanism();
          // The tree builder, the form metadata builder and the singleton-entity version validator
          // go into the Configurator feature. More validators and objects are added to the same
          // feature further down.
          context.Features.Configurator(options=>
          {
	          options.RegisterConfiguratorTreeBuilder<CoreConfigurationTreeServiceBuilder>();
	          options.RegisterConfiguratorFormMetadataBuilder<CoreFormMetadataBuilder>();
	          options.RegisterConfigurationVersionValidator<SingletonEntityConfigurationVersionValidator>();
          });
          // Singleton, so one container instance serves the whole application lifetime.
          context.Services.AddSingleton<IEntitiesIconCssClassContainer, EntitiesIconCssClassContainer>();

        // The geometry text service is a singleton. The quantity service on the next line is
        // transient, so each resolution creates a new instance.
        context.Services.AddSingleton<ITextGeometryServices, NetTopologySuiteTextGeometryServices>();
        context.Services.AddTransient<IStandardQuantityService, StandardQuantityService>();
        context.Features.DataSources(options =>
        {
	        // ScalarTimeSeriesDataSource is the only data source type this module adds.
	        options.AddDataSource<ScalarTimeSeriesDataSource>();
        });
        context.AddDataSourceProviderManager();

        // Transient, so every resolution of IComputeDispatcherSessionFactory creates a new
        // factory.
        context.Services.AddTransient<IComputeDispatcherSessionFactory, ComputeDispatcherSessionFactory>();
          context.AddExperimentalComputeMethods();
          context.AddMxParserMathematicalExpression();
          context.RegisterComputeMethodsToSchedule();
          // Seven periodic compute method types are registered as scheduled computations in a
          // single chained call.
          context.Features.Scheduler(options =>
	          options.RegisterScheduledComputation<PeriodicStateCountComputeMethod>()
		          .RegisterScheduledComputation<PeriodicIndexDifferenceComputeMethod>()
		          .RegisterScheduledComputation<PeriodicStateDurationComputeMethod>()
		          .RegisterScheduledComputation<PeriodicAggregationComputeMethod>()
		          .RegisterScheduledComputation<PeriodicMathematicalExpressionCalculator>()
		          .RegisterScheduledComputation<DailyYearVariationComputeMethod>()
		          .RegisterScheduledComputation<ResamplingComputeMethod>());
          
          // Registered as its concrete type, without an interface. OnVersionStarted resolves it
          // with GetRequiredService, which throws InvalidOperationException if this line is
          // removed.
          context.Services.AddTransient<TimeSeriesSourceDefaultValueManager>();
          context.Services.AddDeferredSampleService();
          context.Features.TimeSeries(options =>
          {
	          // The binary repository receives the shared SpatialFieldBinarySerializer.Instance
	          // rather than a new serializer.
	          options.RegisterBinaryRepository(SpatialFieldBinarySerializer.Instance);
          });

          // Database configuration, includes registration of the EM2S database migrations
          context.Features.Infrastructure(options =>
	          options.ConfigureDatabase(databaseOptions =>
		          databaseOptions.RegisterDatabaseMigration(o =>
		          {
			          // Adds two migration scripts, "Em2s" with UpgradeEm2sDatabase.sql and
			          // "Em2sApplication" with Em2s.Application.UpgradeScript.sql. Their first
			          // generic arguments differ: Em2sRuntime for the first and CoreModule for the
			          // second.
			          o.AddSingleMigrationScript<Em2sRuntime, Em2sInfrastructure>("Em2s",
				          "UpgradeEm2sDatabase.sql");
			          o.AddSingleMigrationScript<CoreModule, Em2sInfrastructure>("Em2sApplication",
				          "Em2s.Application.UpgradeScript.sql");
		          })));

          // Register the dependency injection for the entity templating service
          context.Services.AddEntityTemplating();
          
          // Registers the default hierarchy builders
          context.RegisterDefaultHierarchyBuilders();
          context.Features.Hierarchy(config =>
          {
	          // Site becomes a navigation entity and OrganizationalEntity the root entity, both
	          // registered with onlyRegisterChildren set to false.
	          config.RegisterHierarchyNavigationEntity<Site>(onlyRegisterChildren: false);
	          config.RegisterHierarchyRootEntity<OrganizationalEntity>(onlyRegisterChildren: false);
          });
          
          // Register the graph validator
          context.Features.Configurator(options =>
	          options.RegisterConfigurationVersionValidator<HierarchyDependencyGraphValidator>());

          // Audit log registrations for user management and, on the next statement, for
          // configuration versions.
          context.RegisterUserManagementAuditLogs();

	  context.RegisterConfigurationVersionAuditLogTypes();

          context.Features.Scheduler(options =>
          {
	          // Four task types are registered as configured tasks.
	          options.RegisterConfiguredTasks<ProcessRunnerTask>();
	          options.RegisterConfiguredTasks<IdleTask>();
	          options.RegisterConfiguredTasks<PipelineTask>();
	          options.RegisterConfiguredTasks<AlarmOnLackOfDataTask>();
          });

          context.Features.Configurator(options =>
          {
	          // Registers four object types with the configurator: the abstract-named
	          // ExclusivitySettingsBase, two exclusivity settings types and
	          // ThresholdAlarmCondition.
	          options.RegisterObject<ExclusivitySettingsBase>();
	          options.RegisterObject<StrictlyExclusiveSettings>();
	          options.RegisterObject<PipelineExclusiveSettings>();
	          options.RegisterObject<ThresholdAlarmCondition>();
          });

          context.AddTimeSeriesChangeTaskTrigger();
          
          // Cloning a Geometry value uses NetTopologySuite's Copy, which makes a deep copy.
          // Without it, a cloned entity and its source would share the same geometry instance.
          EntityCloner.RegisterCloner<Geometry>(g => g.Copy());

           context.Features.Infrastructure(options =>
	           options.ConfigureOpenApi(openApiOptions =>
	           {
		           // Three OpenAPI documents, all tied to WebApiModule. The first two are scoped
		           // documents for configuration and identity settings; the third is a public
		           // document for the configuration API.
		           openApiOptions.AddScopedOpenApiDocument<WebApiModule>(apiGroupName: "em2s.configuration.v1",
			           title: "EM2S Configuration");
		           openApiOptions.AddScopedOpenApiDocument<WebApiModule>(apiGroupName: ApiGroupNames.IdentitySettingsV1,
			           title: "EM2S Application (Identity Settings)");
		           openApiOptions.AddScopedOpenApiPublicDocument<WebApiModule>(apiGroupName: "public.configuration.v1",
			           title: "EM2S Configuration Public API");
	           }));

          // Entity query handlers from the assembly containing Em2sInfrastructure are registered
          // only when the configuration is stateless. Otherwise this module registers none from
          // that assembly.
          if (context.Configuration.IsStateless())
          {
	          context.Features.Entities(config =>
		          config.RegisterEntitiesQueryHandlerFromAssemblyContainingType<Em2sInfrastructure>());
          }
          
          context.Features.MessageBus(o =>
          {
	          // SchedulerEventHandler is registered once per event type. It receives task created,
	          // progress updated and completed events, and nothing else from this call.
	          o.RegisterInternalEventHandler<SchedulerEventHandler, ITaskCreated>()
	           .RegisterInternalEventHandler<SchedulerEventHandler, ITaskProgressUpdated>()
	           .RegisterInternalEventHandler<SchedulerEventHandler, ITaskCompleted>();
          });
      }

	/// <summary>
	/// Defines four roles and three profiles. Administrator and User get only a localized name.
	/// Configurator gets two application permissions, and ConfigurationViewer gets read-only
	/// configurator access.
	/// </summary>
	protected override void OnConfigureAuthorization(IAuthorizationConfigurationContext context)
	{
		base.OnConfigureAuthorization(context);
		context
			.AddRole(
				PlatformRoles.Administrator,
				LocalizableString.FromResource(() => AuthorizationResources.AdministratorRole));
		context
			.AddRole(
				PlatformRoles.User,
				LocalizableString.FromResource(() => AuthorizationResources.UserRole));
		context
			.AddRole(
				PlatformRoles.Configurator,
				LocalizableString.FromResource(() => AuthorizationResources.ConfiguratorRole),
				PlatformApplicationPermissions.AccessConfiguratorInEdition,
				PlatformApplicationPermissions.ManagerPublicViews);
		context
			.AddRole(
				PlatformRoles.ConfigurationViewer,
				LocalizableString.FromResource(() => AuthorizationResources.ConfigurationViewerRole),
				PlatformApplicationPermissions.AccessConfiguratorInReadOnlyMode);
		
		// Each profile extends the previous one. Viewer has 3 permissions, all of which are in
		// DataManager's 10. LocalAdmin has those 10 plus ManageUser and
		// ConfigureEntityFromWorkspace, for 12 in total.
		context.AddProfile(
				PlatformProfiles.Viewer,
				LocalizableString.FromResource(() => AuthorizationResources.ViewerProfile),
				PlatformHierarchicalPermissions.ViewData,
				PlatformHierarchicalPermissions.DashboardAccess,
                PlatformHierarchicalPermissions.ViewEntityComment);
		context
			.AddProfile(
				PlatformProfiles.DataManager,
				LocalizableString.FromResource(() => AuthorizationResources.DataManagerProfile),
				PlatformHierarchicalPermissions.ViewData,
				PlatformHierarchicalPermissions.AcquisitionAccess,
				PlatformHierarchicalPermissions.DashboardAccess,
				PlatformHierarchicalPermissions.TimeSeriesManualDataEntry,
				PlatformHierarchicalPermissions.DataValidation,
				PlatformHierarchicalPermissions.DataAdministration,
				PlatformHierarchicalPermissions.DashboardEdition,
				PlatformHierarchicalPermissions.WorkspacePublicViewsEdition,
                PlatformHierarchicalPermissions.ViewEntityComment,
                PlatformHierarchicalPermissions.ManageEntityComment);
		context
			.AddProfile(
				PlatformProfiles.LocalAdmin,
				LocalizableString.FromResource(() => AuthorizationResources.LocalAdminProfile),
				PlatformHierarchicalPermissions.ManageUser,
				PlatformHierarchicalPermissions.ViewData,
				PlatformHierarchicalPermissions.AcquisitionAccess,
				PlatformHierarchicalPermissions.DashboardAccess,
				PlatformHierarchicalPermissions.TimeSeriesManualDataEntry,
				PlatformHierarchicalPermissions.DataValidation,
				PlatformHierarchicalPermissions.DataAdministration,
				PlatformHierarchicalPermissions.DashboardEdition,
				PlatformHierarchicalPermissions.WorkspacePublicViewsEdition,
                PlatformHierarchicalPermissions.ViewEntityComment,
                PlatformHierarchicalPermissions.ManageEntityComment,
                PlatformHierarchicalPermissions.ConfigureEntityFromWorkspace);
	}

	protected override void OnConfigureMvc(IMvcBuilder builder)
	{
		base.OnConfigureMvc(builder);

		// Adds three assemblies as application parts so that MVC discovers the controllers they
		// contain.
		builder
            .AddApplicationPart(typeof(TimeSeriesController).Assembly)
            .AddApplicationPart(typeof(CoreModule).Assembly)
			.AddApplicationPart(typeof(VersionsController).Assembly);
	}

	protected override void OnMapEndpoints(IEndpointRouteBuilder builder)
	{
		base.OnMapEndpoints(builder);

		// Two SignalR hubs are mapped at relative routes under "hubs/".
		builder.MapHub<SystemNotificationHub>("hubs/em2s.system-notifications");
		
		builder.MapHub<MessageAreaHub>("hubs/em2s.message-area");
	}

    protected override void OnPreConfigurePipeline(IApplicationBuilder applicationBuilder)
	{
		base.OnPreConfigurePipeline(applicationBuilder);
        // Registers icon CSS classes for three entity types: TimeSeriesBase, SystemTimeZone and
        // DataConnector.
        applicationBuilder.RegisterIconCssClass<TimeSeriesBase>(CoreEntitiesIcons.TimeSeriesIcon);
        applicationBuilder.RegisterIconCssClass<SystemTimeZone>(CoreEntitiesIcons.SystemTimeZoneIcon);
        applicationBuilder.RegisterIconCssClass<DataConnector>(CoreEntitiesIcons.DataConnectorIcon);
    }

	protected override void OnConfigurePipeline(ApplicationPipelineConfigurationContext context)
	{
		base.OnConfigurePipeline(context);
		// Requests under /docs are served from the relative directory ./Documentation/Static.
		context.ApplicationBuilder.UsePhysicalSpa("/docs", "./Documentation/Static");
	}

	protected override void OnVersionStarted(RuntimeVersionStartedContext context)
	{
		// The manager is transient and is resolved from the provider given by the context, using
		// the registration made in OnInitialize.
		var defaultValueManager = context.ServiceProvider.GetRequiredService<TimeSeriesSourceDefaultValueManager>();

		// The hook returns void, so ApplyAsync is run to completion synchronously before the hook
		// returns.
		AsyncHelper.RunSynchronously(() => defaultValueManager.ApplyAsync());
	}
}
#endregion
