/*
 * Adds a token and its expiry time to the base success flag for a biometric enrollment reply.
 */
using System;

namespace Gallelio.InspectR.Models.Api.Responses.Auth
{
    public class EnrollBiometricsResponseModel : ResponseModelBase
    {
        public EnrollBiometricsResponseModel() : base() { }
        public EnrollBiometricsResponseModel(bool success) : base(success) { }

        public string Token { get; set; }
        public DateTime Expires { get; set; }
    }
}
