/*
 * Declares the kiosk's back-office link: events for start, catalogue and advertisement refresh and
 * remote reboots, properties for activation state and last contact, and on-demand sync calls.
 */
using System;

namespace Service.Middleware
{
    public interface IMiddlewareService
    {
        event EventHandler ServiceStarted;
        event EventHandler ProductUpdate;
        event EventHandler AdvertisementUpdate;
        event EventHandler SoftReboot;
        event EventHandler Reboot;

        string ActivationCode { get; }
        bool Unauthorized { get; }
        DateTime LastProductUpdate { get; }
        DateTime LastHeartbeat { get; }

        void Start();
        void UpdateProducts();
        void UpdateAdvertisements();
        void UpdateMetadata();
        void UpdateWeather();
        void PostCollection();
    }
}
