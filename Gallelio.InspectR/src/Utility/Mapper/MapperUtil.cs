/*
 * Builds the app's mapping configuration from API models to the Models.Realm types, plus a
 * DateTime to DateTimeOffset converter. Pairs followed by Using get a transformer that sets
 * specific fields by hand. Pairs without it, such as addresses, agents, flags and lookups, are
 * only entered in the type map.
 */
using System;
using System.Collections.Generic;
using Gallelio.InspectR.Extensions;
using Gallelio.InspectR.Models.Api;
using Gallelio.InspectR.Models.Realm;
using Gallelio.InspectR.Utility.Mapper.Fluent;

namespace Gallelio.InspectR.Utility.Mapper
{
    public static class MapperUtil
    {
        public static MapperConfig BuildConfig() =>
            new MapperConfigBuilder()
                .Map<OrderApiModel, Order>()
                .Using((mapper, apiOrder, order) =>
                {
                    // Fields whose names differ between the two models are copied by hand;
                    // AgentPhoneNumber becomes null when the order has no agent.
                    order.ConfirmationCode = apiOrder.Id;
                    order.InsuredPhoneNumber = apiOrder.PhoneNumber;
                    order.InsuredPhoneNumber2 = apiOrder.PhoneNumber2;
                    order.AgentPhoneNumber = apiOrder.Agent?.PhoneNumber;

                    // Runs after the assignments above, so the order handed to KeyFor already
                    // carries the new confirmation code and phone numbers.
                    foreach (var label in order.PhotoLabels)
                    {
                        label.Key = PhotoLabel.KeyFor(label, order);
                    }
                })
                .Map<AddressApiModel, Address>()
                .Map<AgentApiModel, Agent>()
                .Map<FlagsApiModel, OrderFlags>()
                .Map<MetadataApiModel, OrderMetadata>()
                .Using((mapper, apiModel, metadata) =>
                {
                    // Each list is cleared and refilled, so mapping again replaces its contents
                    // instead of appending; the elements go through the same mapper.
                    metadata.AvailableAttemptTypes.ClearAnd()
                        .AddRange(mapper.Map<List<AttemptType>>(apiModel.AvailableAttemptTypes));

                    metadata.AvailableAttemptActions.ClearAnd()
                        .AddRange(mapper.Map<List<AttemptAction>>(apiModel.AvailableAttemptActions));

                    metadata.AvailableAttemptResults.ClearAnd()
                        .AddRange(mapper.Map<List<AttemptResult>>(apiModel.AvailableAttemptResults));

                    metadata.AvailableAttemptPhoneNumbers.ClearAnd()
                        .AddRange(mapper.Map<List<AttemptPhoneNumber>>(apiModel.AvailableAttemptPhoneNumbers));
                })
                .Map<LookupModel, Supplement>()
                .Map<PhotoLabelApiModel, PhotoLabel>()
                .Using((mapper, apiLabel, label) =>
                {
                    label.RequiredCount = apiLabel.Count;
                })
                .Convert<DateTime, DateTimeOffset>()
                .With((m, dt) => new DateTimeOffset(dt, TimeSpan.Zero))
                .Build();
    }
}
