/*
 * Registers how model types appear in generated forms with a form metadata service: which
 * properties are shown, hidden, read-only or required, how they are grouped, and whether arrays
 * render as tables or types as drop-down lists. Configure is the entry point. It first declares
 * fixed per-type layouts through fluent chains. It then walks the model metadata's type tree so
 * that each leaf type under the instantaneous and recurrent compute method bases gets a shared
 * advanced section. Last, it adds a layout gated by a feature flag. Each chain's result is
 * discarded because the calls matter only for what they register on the service.
 */
using Microsoft.FeatureManagement;
using FendaVia.Em2s;
using FendaVia.Em2s.Alarms;
using FendaVia.Em2s.ComputeMethods;
using FendaVia.Em2s.ComputeMethods.Aggregation;
using FendaVia.Em2s.ComputeMethods.Calculator;
using FendaVia.Em2s.ComputeMethods.Standard;
using FendaVia.Em2s.ComputeMethods.State;
using FendaVia.Em2s.Metadata;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Em2s.TimeSeries.ComputeMethods;
using Lordetro.Em2s.Application.Foundation.Tasks;
using Lordetro.Em2s.Configuration.Services;
using System.Collections.Generic;
using System.Linq;

namespace Lordetro.Em2s.Application.Foundation.Core.Configuration
{
    internal class CoreFormMetadataBuilder : IFormMetadataBuilder
    {
        /// <summary>
        /// Supplies the type tree used to find derived compute method types; when a base type
        /// lookup returns null, that whole family is skipped.
        /// </summary>
        private readonly IModelMetadata modelMetadata;
        /// <summary>
        /// Read only by ConfigureExperimentalComputeMethods to decide whether the experimental
        /// layout is registered.
        /// </summary>
        private readonly IFeatureManager featureManager;

        public CoreFormMetadataBuilder(IModelMetadata modelMetadata, IFeatureManager featureManager)
        {
            this.modelMetadata = modelMetadata;
            this.featureManager = featureManager;
        }

        public void Configure(IFormMetadataService service)
        {
            // Checks the service argument before any registration is made.
            ValidationHelper.IsNotNull(service, nameof(service));

            // Attached properties are shown, and Mnemonic is moved into the advanced section
            // instead of the main form.
            _ = service.ForType<EntityBase>()
                .ShowAttachedProperties()
                .BeginAdvancedSection()
                .Show(p => p.Mnemonic)
                .EndAdvancedSection();

            // Starts from hidden fields, so only the listed properties appear, and Source is the
            // only one marked required. Groups nest: Thresholds sits inside AdditionalTimeSeries
            // and is closed by the inner EndGroup before TargetTimeSeries is added to the outer
            // group. That is why the Begin and End calls must stay balanced and in this order.
            _ = service.ForType<ScalarTimeSeries>(AllFieldsBehavior.Hidden)
                .Show(p => p.Parent)
                .Show(p => p.Quantity)
                .ShowRequired(p => p.Source)
                .BeginGroup(FormMetadataResources.DataManagement)
                    .Show(p => p.Validators)
                    .Show(p => p.GapFiller)
                    .Show(p => p.Alarms)
                .EndGroup()
                .BeginGroup(FormMetadataResources.AdditionalTimeSeries, true)
                    .BeginGroup(FormMetadataResources.Thresholds, true)
                        .Show(p => p.CriticalUpperThresholdTimeSeries)
                        .Show(p => p.WarningUpperThresholdTimeSeries)
                        .Show(p => p.CriticalLowerThresholdTimeSeries)
                        .Show(p => p.WarningLowerThresholdTimeSeries)
                    .EndGroup()
                    .Show(p => p.TargetTimeSeries)
                .EndGroup()
                 .BeginAdvancedSection()
                    .Show(p => p.Name)
                    .Show(p => p.Description)
                    .Show(p => p.Id, null, true)
                .EndAdvancedSection();

            // Alarm arrays render as tables that stay non-compact both when an entity is being
            // created and when a collection is being edited.
            _ = service.ForType<ScalarTimeSeriesAlarm>()
                .UseTableModeInArray(isCompactInEntityCreation: false, isCompactInCollectionEditing: false)
                .Show(p => p.Conditions)
                .Show(p => p.Description)
                .Show(p => p.GroupName)
                .Show(p => p.Level)
                .Show(p => p.Mnemonic)
                .Show(p => p.Name);

            _ = service.ForType<Location>(AllFieldsBehavior.Hidden)
                .UseTableModeInArray(isCompactInEntityCreation: false, isCompactInCollectionEditing: false)
                .Show(p => p.Latitude)
                .Show(p => p.Longitude);

            _ = service.ForType<Location3D>(AllFieldsBehavior.Hidden)
                .UseTableModeInArray(isCompactInEntityCreation: false, isCompactInCollectionEditing: false)
                .Show(p => p.Latitude)
                .Show(p => p.Longitude)
                .Show(p => p.Altitude);

            // Every listed Dimension property is read-only.
            _ = service.ForType<Dimension>()
                .ShowReadOnly(p => p.Name)
                .ShowReadOnly(p => p.Description)
                .ShowReadOnly(p => p.Mnemonic)
                .ShowReadOnly(p => p.Parent);

            // Every listed property is read-only except Symbol. AsDropDownList makes a Unit
            // reference a pick from a list.
            _ = service.ForType<Unit>()
                .ShowReadOnly(p => p.Name)
                .ShowReadOnly(p => p.Description)
                .ShowReadOnly(p => p.Mnemonic)
                .ShowReadOnly(p => p.Parent)
                .ShowReadOnly(p => p.DefaultUnit)
                .ShowReadOnly(p => p.Scale)
                .ShowReadOnly(p => p.Offset)
                .Show(p => p.Symbol)
                .AsDropDownList();

            _ = service.ForType<Quantity>()
                .AsDropDownList();

            _ = service.ForType<SystemTimeZone>()
                .AsDropDownList();

            // Each recurring period type exposes only the fields that fit its granularity. Daily
            // shows only Offset, Yearly has no Value, and Weekly and Monthly split the offset into
            // a day part and a time part.
            _ = service.ForType<SecondRecurringPeriodConfiguration>()
                .Show(p => p.Value);

            _ = service.ForType<MinuteRecurringPeriodConfiguration>()
                .Show(p => p.Value)
                .Show(p => p.Offset);

            _ = service.ForType<HourRecurringPeriodConfiguration>()
                .Show(p => p.Value)
                .Show(p => p.Offset);

            _ = service.ForType<DailyRecurringPeriodConfiguration>()
                .Show(p => p.Offset);

            _ = service.ForType<WeeklyRecurringPeriodConfiguration>()
                .Show(p => p.Value)
                .Show(p => p.OffsetDayOfWeek)
                .Show(p => p.OffsetTime);

            _ = service.ForType<MonthlyRecurringPeriodConfiguration>()
                .Show(p => p.Value)
                .Show(p => p.OffsetDay)
                .Show(p => p.OffsetTime);

            _ = service.ForType<YearlyRecurringPeriodConfiguration>()
                .Show(p => p.OffsetMonth)
                .Show(p => p.OffsetDay)
                .Show(p => p.OffsetTime);

            // Origin is hidden at the validator base level, while the derived validators below
            // only add their own fields.
            _ = service.ForType<ValidatorBase>()
                .Hide(p => p.Origin);

            _ = service.ForType<ScalarFaultValidator>()
                .Show(p => p.FaultIndicators);

            _ = service.ForType<FaultIndicator>()
                .Show(p => p.TimeSeries);

            _ = service.ForType<ScalarSlopeValidator>()
                .Show(p => p.MaximumLastDataSampleTimeSpan)
                .Show(p => p.SlopeTimeSpan);

            _ = service.ForType<ConversionElement>(AllFieldsBehavior.Hidden)
               .UseTableModeInArray(isCompactInEntityCreation: false, isCompactInCollectionEditing: false)
               .Show(p => p.InputValue)
               .Show(p => p.OutputValue);

            _ = service.ForType<InstantRollingAggregationComputeMethod>()
                .Show(p => p.TimeWindow)
                .Show(p => p.InputTimeSeries);

            _ = service.ForType<InstantAggregationComputeMethod>()
                .Show(p => p.InputTimeSeries);

            _ = service.ForType<PeriodicAggregationComputeMethod>()
                .Show(p => p.InputTimeSeries);

            _ = service.ForType<DailyYearVariationComputeMethod>()
                .Show(p => p.InputTimeSeries);

            _ = service.ForType<PeriodicIndexDifferenceComputeMethod>()
                .Show(p => p.IndexTimeSeries);

            _ = service.ForType<PeriodicStateCountComputeMethod>()
                .Show(p => p.StateTimeSeries)
                .Show(p => p.Period);

            _ = service.ForType<PeriodicStateDurationComputeMethod>()
                .Show(p => p.StateTimeSeries)
                .Show(p => p.Period);

            _ = service.ForType<PeriodicMathematicalExpressionCalculator>()
                .Show(p => p.Expression);

            _ = service.ForType<InstantMathematicalExpressionCalculator>()
               .Show(p => p.Expression);

            _ = service.ForType<ResamplingComputeMethod>()
                .Show(p => p.InputTimeSeries)
                .Show(p => p.Period);

            _ = service.ForType<InstantRunningAggregationComputeMethod>()
                .Show(p => p.InputTimeSeries)
                .Show(p => p.Period);

            // Parent is hidden at the task base level; the concrete tasks below start from hidden
            // fields and list what they show.
            _ = service.ForType<TaskBase>()
                .Hide(p => p.Parent);

            _ = service.ForType<IdleTask>(AllFieldsBehavior.Hidden)
                .Show(p => p.Duration);

            _ = service.ForType<ProcessRunnerTask>(AllFieldsBehavior.Hidden)
                .Show(p => p.ExecutablePath)
                .Show(p => p.WorkingDirectory)
                .Show(p => p.Arguments)
                .Show(p => p.Timeout)
                .Show(p => p.Scheduler);

            _ = service.ForType<TimeSeriesSource<double>>()
               .Show(p => p.SourceDefaultValue, int.MaxValue);

            _ = service.ForType<AlarmOnLackOfDataTask>(AllFieldsBehavior.Hidden)
                .Show(p => p.Scheduler)
                .Show(p => p.TimeSeriesAlarmsCollection);

            _ = service.ForType<TimeSeriesAlarm>(AllFieldsBehavior.Hidden)
                .Show(p => p.AlarmTimeSeries)
                .Show(p => p.TimeSinceLastValue)
                .Show(p => p.AlarmLevel)
                .Show(p => p.Name)
                .Show(p => p.Description)
                .Show(p => p.AlarmGroup);

            // The hierarchy-driven registrations run after the fixed ones. A compute method type
            // configured above can therefore receive a second ForType call that adds the advanced
            // section.
            ConfigureInstantaneousComputeMethods(service);
            ConfigureRecurrentComputeMethods(service);
            ConfigureExperimentalComputeMethods(service);
        }

        void ConfigureInstantaneousComputeMethods(IFormMetadataService service)
        {
            // Looks up the double-valued closed generic base. If the model has no metadata for it,
            // nothing is registered.
            TypeMetadataBase instantaneousComputeMethodBase = modelMetadata.GetTypeMetadata(typeof(InstantaneousComputeMethodBase<double>));
            if (instantaneousComputeMethodBase is null) return;

            // For each leaf type, the advanced section lists IgnoreInvalidValues,
            // IgnoreMissingValues, then ExtendPreviousValue when applicable, then MaxGap.
            foreach (TypeMetadataBase type in GetRecursivelyDerivedTypes(instantaneousComputeMethodBase))
            {
                // The string overloads of Show are used with nameof because the type is only known
                // at run time through ClrType, so no typed lambda is possible.
                BaseFormMetadataBuilder baseFormMetadataBuilder = service.ForType(type.ClrType)
                    .BeginAdvancedSection()
                    .Show(nameof(InstantaneousComputeMethodBase<double>.IgnoreInvalidValues))
                    .Show(nameof(InstantaneousComputeMethodBase<double>.IgnoreMissingValues));

                // ExtendPreviousValue is added only for types implementing the interface, which
                // keeps it in third place between the ignore flags and MaxGap.
                if (typeof(IMethodWithPreviousValueExtension).IsAssignableFrom(type.ClrType))
                    baseFormMetadataBuilder.Show(nameof(IMethodWithPreviousValueExtension.ExtendPreviousValue));

                _ = baseFormMetadataBuilder
                  .Show(nameof(InstantaneousComputeMethodBase<double>.MaxGap))
                    .EndAdvancedSection();
            }
        }

        void ConfigureRecurrentComputeMethods(IFormMetadataService service)
        {
            // Same walk as for instantaneous methods, but over the recurrent base, with TimeWindow
            // and TimeWindowOffset appended after MaxGap.
            TypeMetadataBase recurrentComputeMethodBase = modelMetadata.GetTypeMetadata(typeof(RecurrentComputeMethodBase<double>));
            if (recurrentComputeMethodBase is null) return;

            foreach (TypeMetadataBase type in GetRecursivelyDerivedTypes(recurrentComputeMethodBase))
            {
                BaseFormMetadataBuilder baseFormMetadataBuilder = service.ForType(type.ClrType)
                    .BeginAdvancedSection()
                    .Show(nameof(InstantaneousComputeMethodBase<double>.IgnoreInvalidValues))
                    .Show(nameof(InstantaneousComputeMethodBase<double>.IgnoreMissingValues));

                if (typeof(IMethodWithPreviousValueExtension).IsAssignableFrom(type.ClrType))
                    baseFormMetadataBuilder.Show(nameof(IMethodWithPreviousValueExtension.ExtendPreviousValue));

                _ = baseFormMetadataBuilder
                  .Show(nameof(InstantaneousComputeMethodBase<double>.MaxGap))
                  .Show(nameof(RecurrentComputeMethodBase<double>.TimeWindow))
                  .Show(nameof(RecurrentComputeMethodBase<double>.TimeWindowOffset))
                  .EndAdvancedSection();
            }
        }

        /// <summary>
        /// Yields only leaf types, depth first, and skips intermediate ones. For a base with
        /// children A (no children) and B (children C and D), it yields A, C, D. A base with no
        /// derived types yields itself, so the base then gets the section.
        /// </summary>
        IEnumerable<TypeMetadataBase> GetRecursivelyDerivedTypes(TypeMetadataBase type)
        {
            if (type.DerivedTypes.Count == 0)
                yield return type;
            else
                foreach (var typeMetadata in type.DerivedTypes.SelectMany(t => GetRecursivelyDerivedTypes(t)))
                    yield return typeMetadata;
        }

        private void ConfigureExperimentalComputeMethods(IFormMetadataService service)
        {
            // Registration happens inside the callback, so
            // PeriodicAggregationWithResetComputeMethod gets this layout only when the
            // experimental compute methods flag is enabled.
            featureManager.IfFeatureIsEnabled(ComputeMethodsFeature.ComputeMethodsExperimental, () =>
            {
                _ = service.ForType<PeriodicAggregationWithResetComputeMethod>()
                          .Show(p => p.ResetTimeSeries)
                          .Show(p => p.InputTimeSeries);
            });
        }
    }
}
