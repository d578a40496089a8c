/*
 * One placement on the display layout; its Position becomes a product's hot button when the
 * product has none.
 */
using System;

namespace Service.Middleware.Model
{
    public class DisplayogramDTO
    {
        public int Id { get; set; }
        public string Category { get; set; }
        public string ProductCode { get; set; }
        public int Position { get; set; }
    }
}
