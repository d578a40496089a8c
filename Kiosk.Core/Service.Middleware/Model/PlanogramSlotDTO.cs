/*
 * One planogram slot; the first slot with a non-empty Area for a product code sets that product's
 * area.
 */
using System;

namespace Service.Middleware.Model
{
    public class PlanogramSlotDTO
    {
        public string Slot { get; set; }
        public string ProductCode { get; set; }
        public string Area { get; set; }
        public int Capacity { get; set; }
    }
}
