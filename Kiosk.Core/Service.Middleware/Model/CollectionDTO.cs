/*
 * A cash collection: its time, the bill total and the bills, with Bills starting as an empty list.
 */
using System;
using System.Collections.Generic;

namespace Service.Middleware.Model
{
    public class CollectionDTO
    {
        public DateTime CollectionDate { get; set; }
        public decimal Total { get; set; }
        public List<BillDTO> Bills { get; set; } = new List<BillDTO>();
    }
}
