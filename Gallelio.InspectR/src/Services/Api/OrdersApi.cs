using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Gallelio.InspectR.Extensions;
using Gallelio.InspectR.Models.Api;
using Gallelio.InspectR.Models.Api.Requests.Orders;
using Gallelio.InspectR.Utility;
using Newtonsoft.Json;

namespace Gallelio.InspectR.Services.Api
{
    public class OrdersApi
    {
        private readonly ApiConsumer api;

        public OrdersApi(ApiConsumer api)
        {
            this.api = api;
        }

        /// <summary>
        /// Every returned order is marked with the stub flag used for the request, so callers can
        /// tell partial records from full ones.
        /// </summary>
        public async Task<List<OrderApiModel>> GetOrdersAsync(bool stub = true, CancellationToken cancellationToken = default)
        {
            var route = "orders";

            if (stub)
                route += "?stubs=true";
        
            var result = await api.GetAsync<List<OrderApiModel>>(route, cancellationToken: cancellationToken);

            // Throws if Data is null.
            return result.Data
                    .Select(order => order.With(w => w.IsStub = stub))
                    .ToList();
        }

        public async Task<OrderApiModel> GetOrderAsync(string confirmationCode, bool stub = true,
                CancellationToken cancellationToken = default)
        {
            var route = Constants.Api.Routes.Order(confirmationCode);
        
            // The single-order query uses "stub" while the list query uses "stubs".
            if (stub)
                route += "?stub=true";

            var result = await api.GetAsync<OrderApiModel>(route, cancellationToken: cancellationToken);

            return result.Data?.With(order => order.IsStub = stub);
        }

        public async Task<bool> CreateAttemptAsync(string confirmationCode, Attempt attempt)
        {
            // The result depends only on the confirmation text in Data; the HTTP status is not
            // checked here.
            var result = await api.PostAsync<string>(Constants.Api.Routes.CreateAttempt(confirmationCode), attempt);

            return result.Data == "Attempt Upload Successful";
        }

        public async Task<bool> UpdateInspectorNotes(string confirmationCode, string inspectorNotes)
        {
            var result = await api.PutAsync<string>(Constants.Api.Routes.InspectorNotes(confirmationCode), 
                    new InspectorNotesRequestModel { InspectorNotes = inspectorNotes });

            return result.Data == "Notes successfully updated";
        }
    }
}
