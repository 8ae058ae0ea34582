/*
 * Extension methods that wire core types and services into application startup. Some register
 * entity, trigger and compute-method types through the configurator feature of a
 * RuntimeInitializationContext, and others add service registrations to an IServiceCollection. The
 * context-based methods either return void or return the same context so calls can be chained, and
 * the IServiceCollection methods return the same collection for the same reason.
 * AddTimeSeriesChangeTaskTrigger combines configurator registrations, message bus handlers for two
 * sample events, and one monitoring service exposed under two interfaces.
 * AddExperimentalComputeMethods registers its compute method only when the experimental compute
 * methods feature is enabled.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using FendaVia.Em2s;
using FendaVia.Em2s.ComputeMethods;
using FendaVia.Em2s.ComputeMethods.Aggregation;
using FendaVia.Em2s.ComputeMethods.Calculator;
using FendaVia.Em2s.ComputeMethods.Standard;
using FendaVia.Em2s.ComputeMethods.State;
using FendaVia.Em2s.Execution;
using FendaVia.Em2s.Execution.Triggers.TimeSeriesChange;
using FendaVia.Em2s.Hierarchies;
using FendaVia.Em2s.IO;
using FendaVia.Em2s.Net;
using FendaVia.Em2s.Net.Mail;
using FendaVia.Em2s.Runtime;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Em2s.TimeSeries.ComputeMethods;
using Lordetro.Em2s.Application;
using Lordetro.Em2s.Application.Configurator;
using Lordetro.Em2s.Application.Entities.Templating;
using Lordetro.Em2s.Application.Foundation.DataScience;
using Lordetro.Em2s.Application.MessageBus;
using Lordetro.Em2s.Application.Modeling;
using Lordetro.Em2s.Application.Scheduler;
using Lordetro.Em2s.Dss.Endpoint.Api.Client;
using Lordetro.Em2s.MathematicalExpression;
using Lordetro.Em2s.MathematicalExpression.MxParser;
using System.Diagnostics.CodeAnalysis;
using System.Reactive.Concurrency;

namespace Lordetro.Em2s.Application.Foundation.Core
{
    /// <summary>
    /// Core module definition.
    /// </summary>
    [ExcludeFromCodeCoverage]
    internal static class CoreModuleExtensions
    {
        /// <summary>
        /// Register core objects.
        /// </summary>
        /// <param name="context">The context.</param>
        public static void RegisterCoreEntities(this RuntimeInitializationContext context)
        {
            // Every registration for the core entities goes through one delegate passed to the
            // configurator feature, with the calls grouped by area under the existing headings.
            context.Features.Configurator(
                options =>
                {
                    // Register entities, as we want a default configuration for them to support basic design mode operations.
                    options.RegisterObject<Unit>();
                    options.RegisterObject<Quantity>();
                    options.RegisterObject<StandardQuantity>();
                    options.RegisterObject<ValueName>();
                    options.RegisterObject<Dimension>();
                    options.RegisterObject<SystemTimeZone>();
                    options.RegisterObject<Location>();
                    options.RegisterObject<Location3D>();
                    options.RegisterObject<AttachedEntityMapping>();
                    options.RegisterObject<AttachedScalarTimeSeriesMapping>();

                    // Register first acquisition strategies.
                    options.RegisterObject<AbsoluteDataConnectorFirstAcquisitionStrategy>();
                    options.RegisterObject<RelativeDataConnectorFirstAcquisitionStrategy>();

                    // Register scheduler.
                    options.RegisterObject<SchedulerConfiguration>();
                    options.RegisterObject<TaskTriggerConfigurationBase>();
                    options.RegisterObject<ScheduledTaskTriggerConfiguration>();
                    options.RegisterObject<FileChangesTaskTriggerConfiguration>();

                    // Register recurring period.
                    options.RegisterObject<RecurringPeriod>();
                    options.RegisterObject<RecurringPeriodConfiguration>();
                    options.RegisterObject<HourRecurringPeriodConfiguration>();
                    options.RegisterObject<MinuteRecurringPeriodConfiguration>();
                    options.RegisterObject<DailyRecurringPeriodConfiguration>();
                    options.RegisterObject<WeeklyRecurringPeriodConfiguration>();
                    options.RegisterObject<MonthlyRecurringPeriodConfiguration>();
                    options.RegisterObject<YearlyRecurringPeriodConfiguration>();
                    options.RegisterObject<SecondRecurringPeriodConfiguration>();

                    // Register file provider.
                    options.RegisterObject<FtpFileProvider>();
                    options.RegisterObject<WebDavFileProvider>();
                    options.RegisterObject<DirectoryFileProvider>();
                    options.RegisterObject<SftpFileProvider>();

                    // Register scalar time series base conversion.
                    options.RegisterObject<ScalarTimeSeries>();
                    options.RegisterObject<ScalarTimeSeriesAlarm>();
                    options.RegisterObject<UserInputTimeSeriesSource>();
                    options.RegisterObject<NoneDataConnectorSource>();

                    // Register conversion.
                    options.RegisterObject<ScalarTableConversion>();

                    // Register aggregation.
                    options.RegisterObject<ScalarAggregation>();
                    options.RegisterObject<ScalarTimeSpanAggregation>();
                    options.RegisterObject<InstantMathematicalExpressionCalculator>();

                    // Register cleaning.
                    options.RegisterObject<ScalarFaultValidator>();
                    options.RegisterObject<ScalarMinMaxValidator>();
                    options.RegisterObject<ScalarSlopeValidator>();
                    options.RegisterObject<ScalarDeadbandValidator>();
                    options.RegisterObject<ScalarDefaultValueGapFiller>();
                    options.RegisterObject<ScalarBackwardStepGapFiller>();
                    options.RegisterObject<ScalarForwardStepGapFiller>();
                    options.RegisterObject<ScalarLinearInterpolationGapFiller>();

                    // Register instant methods.
                    options.RegisterObject<InstantAggregationComputeMethod>();
                    options.RegisterObject<InstantRollingAggregationComputeMethod>();

                    // Register periodic methods.
                    options.RegisterObject<PeriodicAggregationComputeMethod>();
                    options.RegisterObject<PeriodicStateDurationComputeMethod>();
                    options.RegisterObject<PeriodicStateCountComputeMethod>();
                    options.RegisterObject<DailyYearVariationComputeMethod>();
                    options.RegisterObject<PeriodicIndexDifferenceComputeMethod>();
                    options.RegisterObject<PeriodicMathematicalExpressionCalculator>();

                    // Register resampling time series method.
                    options.RegisterObject<ResamplingComputeMethod>();

                    // Register new instant compute method.
                    options.RegisterObject<InstantRunningAggregationComputeMethod>();
                });
        }

        /// <summary>
        /// Add maths expression parser based on MathParser.
        /// </summary>
        public static RuntimeInitializationContext AddMxParserMathematicalExpression(this RuntimeInitializationContext context)
        {
            // Added as a singleton, so one factory instance serves every resolution of
            // IMathematicalExpressionFactory. Unlike TryAdd, AddSingleton appends even when the
            // interface is already registered, and resolving a single service returns the last
            // registration, so this call overrides any earlier factory.
            context.Services.AddSingleton<IMathematicalExpressionFactory, MxParserMathematicalExpressionFactory>();

            // The same context is returned so this call can sit in a fluent chain of other context
            // extensions.
            return context;
        }

        /// <summary>
        /// Add experimental compute methods.
        /// </summary>
        public static RuntimeInitializationContext AddExperimentalComputeMethods(this RuntimeInitializationContext context)
        {
            // Experimental compute methods, these compute method are not registered by default in the base application
            // module and automatically. They can be enabled using module experimental compute method feature.
            context
                .IfFeatureIsEnabled(
                ComputeMethodsFeature.ComputeMethodsExperimental,
                action: () =>
                {
                    // The configurator and scheduler registrations share one callback, so the
                    // compute method is either known to both features or to neither. With the
                    // feature disabled, nothing in this block runs.
                    context.Features.Configurator(
                        options =>
                        {
                            options.RegisterObject<PeriodicAggregationWithResetComputeMethod>();
                        });
                    context.Features.Scheduler(
                        options =>
                        {
                            // Registering the type with the scheduler feature is what lets it run
                            // as a scheduled computation; registering it with the configurator
                            // alone would not do this.
                            options.RegisterScheduledComputation<PeriodicAggregationWithResetComputeMethod>();
                        });
                });

            // The context is returned whether or not the feature was enabled, so callers can chain
            // the call in both cases.
            return context;
        }

        /// <summary>
        /// Adds hierarchy services to the specified service collection.
        /// </summary>
        public static IServiceCollection AddHierarchyServices(this IServiceCollection services)
        {
            // Each hierarchy extension returns the collection, which allows the chain. The
            // templating query service is transient, so every resolution builds a new instance.
            services
                .AddHierarchy()
                .AddHierarchyFiltering()
                .AddHierarchyDependencyGraph()
                .AddTransient<IHierarchyTemplatingQueryService, HierarchyTemplatingQueryService>();
            return services;
        }

        /// <summary>
        /// Registers the data science client services: the DSS API client set plus a transient
        /// model runner client factory. It returns the same collection for chaining.
        /// </summary>
        public static IServiceCollection AddDataScienceServices(this IServiceCollection services)
        {
            // The DSS API client registrations are added here, so callers need only this one
            // method to get both parts.
            services.AddDssApiClientServices();

            services.AddTransient<IModelRunnerClientFactory, ModelRunnerClientFactory>();

            return services;
        }

        /// <summary>
        /// Registers SMTP sending with options bound from configuration. It returns the same
        /// collection for chaining.
        /// </summary>
        public static IServiceCollection AddSmtpServices(this IServiceCollection services, IConfiguration configuration)
        {
            services.AddTransient<ISmtpService, SmtpService>();

            // GetSection never returns null. If there is no "Smtp" section, it returns an empty
            // section, and SmtpServiceOptions keeps its default values instead of failing at
            // startup.
            services.Configure<SmtpServiceOptions>(configuration.GetSection("Smtp"));

            return services;
        }

        /// <summary>
        /// Sets up the time series change trigger: its configuration types, handlers for sample
        /// saved and deleted events, and the shared monitoring service.
        /// </summary>
        public static void AddTimeSeriesChangeTaskTrigger(this RuntimeInitializationContext context)
        {
            context.Features.Configurator(
            options =>
            {
                options.RegisterObject<TimeSeriesChangeTaskTriggerConfiguration>();
                options.RegisterObject<ImmediateStrategyConfiguration>();
                options.RegisterObject<CalmStrategyConfiguration>();
                options.RegisterObject<TimeSeriesChangeStrategyConfiguration>();
            });

            context.Features.MessageBus(options =>
            {
                // The same handler type is registered for both the saved and the deleted event, so
                // added and removed samples both reach the change trigger logic.
                options.RegisterInternalEventHandler<TimeSeriesChangeEventHandler, IScalarTimeSeriesDataSamplesSaved>();
                options.RegisterInternalEventHandler<TimeSeriesChangeEventHandler, IScalarTimeSeriesDataSampleDeleted>();
            });

            // The concrete service is registered once as a singleton. The two factory
            // registrations below resolve this same instance, so both interfaces share one object
            // and its state. Registering each interface against the type directly would create
            // separate instances instead.
            context.Services.AddSingleton<TimeSeriesChangeEventMonitoringService>();
            context.Services.AddSingleton<ITimeSeriesChangeEventService>(sp => sp.GetRequiredService<TimeSeriesChangeEventMonitoringService>());
            context.Services.AddSingleton<ITimeSeriesChangeEventPublisher>(sp => sp.GetRequiredService<TimeSeriesChangeEventMonitoringService>());
            // TryAddSingleton adds the Rx default scheduler only when no IScheduler is registered
            // yet, so an earlier registration, such as a test scheduler, takes precedence.
            context.Services.TryAddSingleton<IScheduler>(DefaultScheduler.Instance);
        }
    }
}
