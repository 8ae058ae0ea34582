/*
 * Looks up standard quantities by enum type name through a cache region in the application state
 * store, and fills that region from configuration on a miss. A miss reloads every StandardQuantity
 * from the current configuration version and then retries the lookup once. If the type is still
 * absent, a warning is logged and null is returned.
 */
using Microsoft.Extensions.Logging;
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.Entities;

namespace Lordetro.Em2s.Application.Foundation.Core
{
    internal class StandardQuantityService : IStandardQuantityService
    {
        /// <summary>
        /// The region key is the class name, "StandardQuantityService", which keeps these entries
        /// apart from other regions in the shared store.
        /// </summary>
        private const string CacheRegionKey = nameof(StandardQuantityService);

        private readonly IConfigurationRepositoriesFactory configurationRepositoriesFactory;
        private readonly ILogger<StandardQuantityService> logger;
        private readonly ApplicationStateStore applicationStateStore;

        public StandardQuantityService(IConfigurationRepositoriesFactory configurationRepositoriesFactory, ILogger<StandardQuantityService> logger, ApplicationStateStore applicationStateStore)
        {
            this.configurationRepositoriesFactory = configurationRepositoriesFactory;
            this.applicationStateStore = applicationStateStore;
            this.logger = logger;
        }

        public StandardQuantity? GetStandardQuantity(Enum type)
        {
            // The key is the enum's text form, so Foo.Bar looks up "Bar". An undefined numeric
            // value gives its number as text, for example "7", which matches only a quantity
            // stored with that Type.
            string keyType = type.ToString();

            if (applicationStateStore.TryGetValue<StandardQuantity>(CacheRegionKey, keyType, out var data))
                return data;

            // Warm up
            WarmUpStandardQuantities();

            // Try again
            if (applicationStateStore.TryGetValue<StandardQuantity>(CacheRegionKey, keyType, out data))
                return data;

            // Not found, warn and return null
            logger.LogWarning(StringHelper.FormatCurrentCulture(FoundationResources.StandardQuantityNotFound, keyType));

            return null;
        }

        private void WarmUpStandardQuantities()
        {
            // The repository is disposed as soon as the load finishes. Every miss in
            // GetStandardQuantity repeats this query, so an unknown type costs one repository read
            // per lookup.
            using (var repository = configurationRepositoriesFactory.CreateConfigurationRepositoryFromCurrentVersion())
            {
                var criteria = new ObjectCriteria();
                criteria.Types.Add(typeof(StandardQuantity));

                var standardQuantities = repository.Get(criteria).OfType<StandardQuantity>();
                // Keys compare ignoring case under the invariant culture, so quantity types "Flow"
                // and "flow" map to the same entry.
                Dictionary<string, StandardQuantity> data = new(StringComparer.InvariantCultureIgnoreCase);
                foreach (var standardQuantity in standardQuantities)
                {
                    // TryAdd keeps the first quantity for a given Type and silently drops later
                    // duplicates, including those that differ only by case.
                    data.TryAdd(standardQuantity.Type, standardQuantity);
                }
                // The whole map is handed to the store under the region key in one call, after
                // which the retry in GetStandardQuantity reads from it.
                applicationStateStore.Initialize(CacheRegionKey, data);
            }
        }
    }
}
