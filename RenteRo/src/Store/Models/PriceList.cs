/*
 * Holds the JSON models for order, submit and price-list responses. PriceResponse nests an
 * OrderResultResponse alongside its items and sort keys.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace RenteRo.Views.Store.Models
{
    [JsonObject]
    public class OrderResultResponse
    {
        public int Error { get; set; }
        public string Description { get; set; }
        public int OrderCount { get; set; }
        public decimal OrderAmount { get; set; }
    }

    [JsonObject]
    public class OrderSubmitResponse
    {
        /// <summary>
        /// Defaults to 1, so a response that leaves this field out reads as a nonzero error.
        /// </summary>
        public int Error { get; set; } = 1;
        public long MobilAppOrdersId { get; set; }
        public string ErrorRedirectUrl { get; set; }
        public string Description { get; set; }
        public Order.SubmitTypes SubmitType { get; set; }
        /// <summary>
        /// Keeps 3000 when the JSON gives no value.
        /// </summary>
        public int BannerTimeout { get; set; } = 3000;
        public enum BrowserTypes
        {
            Default, Integrated
        }
        public BrowserTypes BrowserType { get; set; }
        public string BrowserUrl { get; set; }
        public string BrowserUrlForExit { get; set; }
    }

    [JsonObject]
    public class PriceResponse
    {
        public OrderResultResponse OrderResultResponse { get; set; }
        /// <summary>
        /// Starts empty rather than null when the field is absent from the JSON.
        /// </summary>
        public List<PriceListItem> Items { get; set; } = new List<PriceListItem>();
        public string[] Sorted { get; set; } = new string[] { };
    }

}
