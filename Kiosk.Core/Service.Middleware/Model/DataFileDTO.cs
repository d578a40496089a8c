/*
 * A downloaded file: its id, raw bytes and creation time.
 */
using System;

namespace Service.Middleware.Model
{
    public class DataFileDTO
    {
        public string Id { get; set; }
        public byte[] Data { get; set; }
        public DateTime Created { get; set; }
    }
}
