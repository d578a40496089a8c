/*
 * Defines the JSON shape of one sale message; Products starts as an empty list, so an unfilled
 * sale serializes with an empty array.
 */
using System;
using System.Collections.Generic;

namespace Service.UdpMessage
{
    public class SaleData
    {
        public bool Canceled { get; set; }
        public DateTime Processed { get; set; }
        public List<ProductData> Products { get; set; } = new List<ProductData>();
    }

    public class ProductData
    {
        public int Count { get; set; }
        public string Name { get; set; }
        public string Price { get; set; }
    }
}
