/*
 * A provisioning answer: an activation code while pending, then an API key and an optional name.
 */
using System;

namespace Service.Middleware.Model
{
    public class ProvisionResponseDTO
    {
        public string ActivationCode { get; set; }
        public string ApiKey { get; set; }
        public string Name { get; set; }
    }
}
