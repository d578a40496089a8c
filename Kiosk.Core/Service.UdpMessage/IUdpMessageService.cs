/*
 * Sends sales out and reports in Result whether the last send succeeded.
 */
using System.Collections.Generic;

namespace Service.UdpMessage
{
    public interface IUdpMessageService
    {
        bool Result { get; }

        void SendMessage(List<SaleData> sales);
    }
}
