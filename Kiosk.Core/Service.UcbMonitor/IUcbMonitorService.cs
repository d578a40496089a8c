/*
 * Exposes the cash credit and the two ways to change it.
 */
namespace Service.UcbMonitor
{
    public interface IUcbMonitorService
    {
        decimal Credit { get; }

        void AddCredit(decimal amount);
        void AdjustCredit(decimal credit);
    }
}
