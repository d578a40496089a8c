/*
 * One product image; inline Data is stored directly, otherwise DataFileGuid, or code_type when it
 * is empty, names the file to fetch.
 */
using System;

namespace Service.Middleware.Model
{
    public class ProductImageDTO
    {
        public string ProductCode { get; set; }
        public string ImageType { get; set; }
        public string DataFileGuid { get; set; }
        public byte[] Data { get; set; }
        public DateTime Modified { get; set; }
    }
}
