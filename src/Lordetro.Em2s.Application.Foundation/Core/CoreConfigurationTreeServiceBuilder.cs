/*
 * Registers the core part of the configuration tree with the given service. It adds two top-level
 * container nodes, System and Connectors, then entity list nodes, and links some of those lists to
 * a parent by passing the parent's Id, so each parent is added before its children. The Data
 * publishers list is added only when the "MessageBus" feature is enabled. It also declares type
 * hierarchies so that Units nest under Dimensions and time series can nest under other time
 * series.
 */
using FendaVia.Em2s;
using FendaVia.Em2s.Publication.Timeseries;
using FendaVia.Em2s.TimeSeries;
using Lordetro.Em2s.Configuration.Services;
using Lordetro.Em2s.Configuration.Services.ConfigurationTree;
using Lordetro.Em2s.Application.BuildingBlocks.Core;
using FoundationResources = Lordetro.Em2s.Application.Foundation.FoundationResources;
using Lordetro.Em2s.Application.BuildingBlocks.Context;
using Microsoft.FeatureManagement;

namespace Lordetro.Em2s.Application.Foundation.Core
{
    internal class CoreConfigurationTreeServiceBuilder : IConfigurationTreeServiceBuilder
    {
        private readonly IFeatureManager featureManager;

        public CoreConfigurationTreeServiceBuilder(
            IFeatureManager featureManager
            )
        {
            this.featureManager = featureManager;
        }

        public void Configure(IConfigurationTreeService service)
        {
            // The null check runs before any node is added, so a null service fails without
            // leaving a partly built tree.
            ValidationHelper.IsNotNull(service, nameof(service));

            var systemNode = NodeContainerNode.Create()
               .WithId(CoreEntitiesConfigurationTreeNodes.SystemId)
               .WithDisplayName(LocalizableString.FromResource(() => FoundationResources.LabelSystem))
               .WithName("System")
               .WithIconCssClass("desktop")
               .Build();

            service.AddNode(systemNode);

            var connectorsNode = NodeContainerNode.Create()
               .WithId(CoreEntitiesConfigurationTreeNodes.ConnectorsId)
               .WithDisplayName(LocalizableString.FromResource(() => FoundationResources.LabelConnectors))
               .WithName("Connectors")
               .Build();

            service.AddNode(connectorsNode);

            var timezonesEntityListNode = EntityContainerNode.Create<SystemTimeZone>()
                .WithDisplayName(LocalizableString.FromResource(() => FoundationResources.LabelTimeZones))
                .WithName("SystemTimeZone")
                .Build();

            // Passing the System node's Id places the time zone list under System instead of at
            // the top level.
            service.AddNode(timezonesEntityListNode, systemNode.Id);

            // The feature check is async but Configure is synchronous, so the call blocks until
            // the flag is read. When the flag is off, no publishers node exists at all, and when
            // it is on the node is added at the top level, since no parent Id is given.
            if (AsyncHelper.RunSynchronously(() => featureManager.IsEnabledAsync("MessageBus")))
            {
                var publishersEntityListNode = EntityContainerNode.Create<TimeSeriesPublisherBase>()
               .WithDisplayName(LocalizableString.FromResource(() => FoundationResources.LabelPublishers))
               .WithName("Data publishers")
               .Build();

                service.AddNode(publishersEntityListNode);
            }

            // Dimensions are listed under System but can be neither created nor deleted from this
            // node.
            var dimensionEntityListNode = EntityContainerNode.Create<Dimension>()
                .WithDisplayName(LocalizableString.FromResource(() => FoundationResources.LabelDimensions))
                .WithName("Dimensions")
                .AllowEntityCreation(false)
                .AllowEntityDeletion(false)
                .Build();

            service.AddNode(dimensionEntityListNode, systemNode.Id);
            // Declaring Unit as a child type of Dimension in the hierarchy lets Units appear
            // beneath their Dimension.
            service
                .HierarchyForType<Dimension>()
                .AddChildInHierarchy<Unit>();

            var assetConnectorListNode = EntityContainerNode.Create<AssetConnector>()
               .WithDisplayName(LocalizableString.FromResource(() => FoundationResources.LabelAssetConnectors))
               .WithName("AssetConnectors")
               .Build();

            service.AddNode(assetConnectorListNode, connectorsNode.Id);

            // TimeSeriesBase is its own child type here, so a time series may contain further time
            // series in the hierarchy.
            service
                .HierarchyForType<TimeSeriesBase>()
                .AddChildInHierarchy<TimeSeriesBase>();
        }
    }
}
