using Humanizer;
using Gallelio.InspectR.Extensions;
using Gallelio.InspectR.Models;
using Gallelio.InspectR.Models.Api;
using Gallelio.InspectR.Models.Realm;
using Gallelio.InspectR.Services.Abstract;
using Gallelio.InspectR.Services.Api;
using Nito.AsyncEx;
using Realms;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Gallelio.InspectR.Services.Data
{
    /// <summary>
    /// Manages access to InspectionOrder objects.
    /// </summary>
    public class OrdersRepository : RemoteRepositoryBase<Order, string>
    {
        private readonly OrdersApi api;
        private readonly IMapper mapper;
        private readonly PhotosRepository photosRepo;
        
        public OrdersRepository(OrdersApi api, IMapper mapper, PhotosRepository photosRepo)
        {
            this.api = api;
            this.mapper = mapper;
            this.photosRepo = photosRepo;
        }

        protected override async IAsyncEnumerable<Order> FetchObjectsAsync()
        {
            var orders = await api.GetOrdersAsync();
            // A single write transaction spans the whole enumeration and is committed only after
            // every order has been yielded. If the caller stops enumerating early or an exception
            // is thrown, disposing the uncommitted transaction rolls back all changes.
            var transaction = Realm.BeginWrite();

            try
            {
                foreach (var apiOrder in orders)
                {
                    yield return await HandlePostFetchAsync(apiOrder.Id, apiOrder);
                }
                transaction.Commit();
            }
            finally
            {
                transaction?.Dispose();
            }
        }

        protected override Task<Order> FetchSingleObjectAsync(string key)
        {
            var existing = Realm.Find<Order>(key);
            // An order that is not stored locally is treated as a stub, so the lighter version is
            // requested.
            var isStub = existing?.IsStub ?? true;
            return FetchSingleObjectAsync(key, isStub);
        }

        protected Task<Order> FetchSingleObjectAsync(string key, bool stub, CancellationToken cancellationToken = default)
        {
            // The API call and the store update run inside one write, so a failure in either
            // leaves the store unchanged.
            return Realm.WriteTask(async () =>
            {
                var apiOrder = await api.GetOrderAsync(key, stub, cancellationToken);
                return await HandlePostFetchAsync(key, apiOrder);
            });
        }

        public virtual Task UpdateSingleItemAsync(string key, bool stub, CancellationToken cancellationToken = default)
        {
            return FetchSingleObjectAsync(key, stub, cancellationToken);
        }
        
        /// <summary>
        /// Handles the result of GetOrderAsync by converting it into the appropriate objects
        /// and updating the Realm store
        /// </summary>
        /// <param name="apiOrder">The order fetched from the API. May be null.</param>
        private async Task<Order> HandlePostFetchAsync(string confirmationCode, OrderApiModel apiOrder)
        {
            var dbOrder = Realm.Find<Order>(confirmationCode);

            //If the server indicates that the order could not be found, delete the db order and return null
            if (apiOrder == null)
            {
                if (dbOrder != null)
                {
                    // Called before Remove, because the object can no longer be used once it has
                    // been removed from the Realm.
                    dbOrder.WillDelete();
                    Realm.Remove(dbOrder);
                }

                return null;
            }

            var model = mapper.Map<Order>(apiOrder);
            var merged = false;

            // The server sent a stub, but a full order is stored locally. The full details are
            // copied into the incoming model first; otherwise the upsert below would overwrite
            // them with stub data.
            if (model.IsStub && (dbOrder != null && !dbOrder.IsStub))
            {
                this.MergeOrderIntoStub(model, dbOrder);
                merged = true;
            }

            // Upsert with update enabled: an existing order with the same confirmation code is
            // replaced by this model.
            Realm.Add(model, true);

            // Main photo ids are captured now because clearing and reattaching the photos below
            // can drop each label's MainPhoto link. The links are restored by id afterwards.
            var labelMainPhotos = model.PhotoLabels.ToDictionary(label => label.Key, label => label.MainPhoto?.Id);

            if (!merged)
            {
                // Without a merge, the photo list is rebuilt from scratch: remote photos first,
                // then local ones, so nothing stale from the mapped model remains.
                model.Photos.Clear();
                //Build all orphans that we have locally
                await photosRepo.AttachRemotePhotosAsync(apiOrder, model);
                photosRepo.AttachLocalPhotos(model);
            }

            foreach (var (labelKey, mainPhotoId) in labelMainPhotos)
            {
                var label = Realm.Find<PhotoLabel>(labelKey);
                // Labels that no longer exist, or that had no main photo, are left as they are.
                if (label != null && mainPhotoId.HasValue)
                {
                    label.MainPhoto = Realm.Find<OrderPhoto>(mainPhotoId.Value);
                }
            }

            photosRepo.FixPhotoLabels(model);
            photosRepo.FixPhotoSequences(model);

            return model;
        }

        /// <summary>
        /// Gets the list of all orders from the backend, syncs that list with
        /// the local data store, and returns an IQueryable for the list.        
        /// </summary>
        public async Task<IQueryable<Order>> AllOrders(bool fetchIfNeeded = true)
        {
            if (fetchIfNeeded)
            {
                await UpdateIfNeededAsync();
            }
            return Realm.All<Order>();
        }

        public async Task<Order> ByConfirmationCode(string id, bool fetchIfNeeded = true)
        {
            if (fetchIfNeeded)
            {
                await UpdateIfNeededAsync();
            }
            return Realm.Find<Order>(id);
        }

        /// <summary>
        /// Does a basic search on an IQueryable of orders, by comparing the query against various order
        /// fields. 
        /// </summary>
        /// <param name="source">Source of orders to search against</param>
        /// <param name="query">Query string</param>
        public IEnumerable<Order> SearchOrders(IEnumerable<Order> source, string query)
        {
            // A null or whitespace query returns the source unfiltered and unmaterialized.
            if (query.IsNullOrWhiteSpace())
            {
                return source;
            }

            static bool containsQuery(string property, string query)
            {
                return property?.Contains(query, StringComparison.OrdinalIgnoreCase) == true;
            }

            // The source is materialized so the case-insensitive, null-tolerant matching runs in
            // memory rather than as a Realm query.
            IEnumerable<Order> newQuery = source
                .ToList()
                .AsEnumerable()
                .Where(o =>
                {
                    if (containsQuery(o.PolicyNumber, query) ||
                        containsQuery(o.PolicyNumberDisplay, query) ||
                        containsQuery(o.InsuredPresentationName, query) ||
                        containsQuery(o.ConfirmationCode, query) ||
                        containsQuery(o.Address?.ToString(), query) ||
                        (query.Equals("appointment", StringComparison.OrdinalIgnoreCase) && o.HasAppointment) ||
                        (query.Equals("needsappointment", StringComparison.OrdinalIgnoreCase) && o.Flags.AppointmentNeeded)
                        )
                    {
                        return true;
                    }

                    return false;
                });

            if (query.Equals("appointment", StringComparison.OrdinalIgnoreCase))
            {
                // Only the "appointment" keyword sorts its results, earliest appointment first.
                newQuery = newQuery.OrderBy(o => o.Flags.AppointmentDateTime);
            }

            return newQuery.ToList();
        }

        /// <summary>
        /// Merges any of the "select" attributes of a complete order into a stub. 
        /// Usually this is done when the user is viewing the stub, and the full version arrives.
        /// </summary>
        private void MergeOrderIntoStub(Order stubOrder, Order completeOrder)
        {
            // Preconditions
            if (stubOrder.ConfirmationCode != completeOrder.ConfirmationCode)
            {
                // Orders whose confirmation codes differ cannot be merged.
                throw new InvalidOperationException("Cannot merge two unrelated orders");
            }

            if (completeOrder.IsStub)
            {
                throw new InvalidOperationException("Cannot merge a stub order into another stub order");
            }

            // Stub values win when present; the complete order only fills in blanks.
            if (stubOrder.AccountInstructions.IsNullOrWhiteSpace())
            {
                stubOrder.AccountInstructions = completeOrder.AccountInstructions;
            }

            if (stubOrder.SpecialInstructions.IsNullOrWhiteSpace())
            {
                stubOrder.SpecialInstructions = completeOrder.SpecialInstructions;
            }

            // The lists are copied before clearing, because the complete order's collections are
            // emptied and then handed to the stub, which replaces it on upsert.
            var labels = completeOrder.PhotoLabels.ToList();
            var remoteOrphans = completeOrder.Photos.ToList();
            completeOrder.PhotoLabels.Clear();
            completeOrder.Photos.Clear();

            //These should be mirror copies of each other
            stubOrder.PhotoLabels.ClearAnd().AddRange(labels);
            stubOrder.Photos.ClearAnd().AddRange(remoteOrphans);

            // After a merge the stub carries the full data, so it is stored as a complete order.
            stubOrder.IsStub = false;
        }
    }
}
