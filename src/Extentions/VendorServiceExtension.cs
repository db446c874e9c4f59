using Nop.Services.Vendors;
using Nop.Data;
using Nop.Core.Caching;
using Nop.Core.Domain.Vendors;
using Nop.Core.Infrastructure;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace MelveVo.Plugin.DiscountRules.BuyXGetY.Extentions
{
    /// <summary>
    /// Provides extension methods for Vendor service.
    /// </summary>
    public static class VendorServiceExtension 
    {
        /// <summary>
        /// Gets vendors by specified vendor IDs asynchronously.
        /// </summary>
        /// <param name="vendorService">IVendorService instance (not used here but for extension).</param>
        /// <param name="vendorIds">Array of vendor IDs.</param>
        /// <returns>List of Vendor entities.</returns>
        public static async Task<IList<Vendor>> GetVendorsByIdsAsync(this IVendorService vendorService, int[] vendorIds)
        {
            var vendorRepository = EngineContext.Current.Resolve<IRepository<Vendor>>();
            return await vendorRepository.GetByIdsAsync(vendorIds);
        }
    }
}
