/*
 * Stores four lists of available attempt options (types, actions, results and phone numbers) as a
 * Realm object under an integer primary key. Id reads and writes its field while unmanaged and the
 * database once managed. Each list getter caches either a local empty List or the live database
 * list. When the object is added to a realm, the nested helper reports Id as the primary key and
 * copies each local list into the managed one, adding every item to the realm first.
 */
using System.Collections.Generic;
using Realms;

namespace Gallelio.InspectR.Models.Realm
{
    [Preserve(AllMembers = true)]
    [Woven(typeof(OrderMetadata.RealmHelper))]    
    public class OrderMetadata : RealmObject
    {
        #region DatabaseBacking

        /// <summary>
        /// Id is the primary key. It is not copied in CopyToRealm; its value is reported through
        /// TryGetPrimaryKeyValue instead.
        /// </summary>
        private int _Id;
        private IList<AttemptType> _AvailableAttemptTypes;
        private IList<AttemptAction> _AvailableAttemptActions;
        private IList<AttemptResult> _AvailableAttemptResults;
        private IList<AttemptPhoneNumber> _AvailableAttemptPhoneNumbers;

        [PrimaryKey]
        [Preserve]
        [global::Realms.WovenPropertyAttribute]
        public int Id
        {
            // A managed read comes back as RealmInteger<int> and is cast to int.
            get { return IsManaged ? (int)GetRealmIntegerValue<int>("Id") : _Id; }
            set
            {
                if (IsManaged == false)
                {
                    _Id = value;
                    RaisePropertyChanged("Id");
                }
                else
                {
                    // Uses the unique-value setter because Id is the primary key.
                    SetRealmIntegerValueUnique<int>("Id", value);
                }
            }
        }

        [Preserve]
        [global::Realms.WovenPropertyAttribute]
        public IList<AttemptType> AvailableAttemptTypes
        {
            get
            {
                // Created once and cached: a plain List before the object is managed, the live
                // database list after. CopyToRealm resets the field so the managed list replaces
                // the local one.
                if (_AvailableAttemptTypes == null)
                {
                    _AvailableAttemptTypes = IsManaged ? GetListValue<AttemptType>("AvailableAttemptTypes") : new List<AttemptType>();
                }
                
                return _AvailableAttemptTypes;
            }
        }

        [Preserve]
        [global::Realms.WovenPropertyAttribute]
        public IList<AttemptAction> AvailableAttemptActions
        {
            get
            {
                if (_AvailableAttemptActions == null)
                {
                    _AvailableAttemptActions = IsManaged ? GetListValue<AttemptAction>("AvailableAttemptActions") : new List<AttemptAction>();
                }
                
                return _AvailableAttemptActions;
            }
        }

        [Preserve]
        [global::Realms.WovenPropertyAttribute]
        public IList<AttemptResult> AvailableAttemptResults
        {
            get
            {
                if (_AvailableAttemptResults == null)
                {
                    _AvailableAttemptResults = IsManaged ? GetListValue<AttemptResult>("AvailableAttemptResults") : new List<AttemptResult>();
                }
                
                return _AvailableAttemptResults;
            }
        }

        [Preserve]
        [global::Realms.WovenPropertyAttribute]
        public IList<AttemptPhoneNumber> AvailableAttemptPhoneNumbers
        {
            get
            {
                if (_AvailableAttemptPhoneNumbers == null)
                {
                    _AvailableAttemptPhoneNumbers = IsManaged ? GetListValue<AttemptPhoneNumber>("AvailableAttemptPhoneNumbers") : new List<AttemptPhoneNumber>();
                }
                
                return _AvailableAttemptPhoneNumbers;
            }
        }

        [Preserve]
        public OrderMetadata()
        {
        }

        private class RealmHelper : IRealmObjectHelper
        {
            public RealmObject CreateInstance()
            {
                return new OrderMetadata();
            }

            [Preserve]
            public void CopyToRealm(RealmObject instance, bool update, bool skipDefaults)
            {
                // Each of the four blocks below runs the same steps. It takes the local list aside
                // and nulls the field so the getter returns the managed list. It clears that list
                // on a full copy, then adds each item to the realm and appends it.
                var target = (OrderMetadata)instance;

                // With skipDefaults true and no local list ever created, the block is skipped and
                // the stored list is left untouched. With skipDefaults false it runs even for
                // null, which just clears the stored list.
                if (!skipDefaults || target._AvailableAttemptTypes != null)
                {
                    var backingValue = target._AvailableAttemptTypes;
                    target._AvailableAttemptTypes = null;

                    if (!skipDefaults)
                    {
                        target.AvailableAttemptTypes.Clear();
                    }

                    if (backingValue != null)
                    {
                        for (int i = 0; i < backingValue.Count; i++)
                        {
                            // Adding the item to the realm first (updating an existing one when
                            // update is true) makes it managed before it is linked. For example,
                            // three local attempt types become three stored objects and three list
                            // entries in the same order.
                            target.Realm.Add(backingValue[i], update);
                            target.AvailableAttemptTypes.Add(backingValue[i]);
                        }
                    }
                }

                if (!skipDefaults || target._AvailableAttemptActions != null)
                {
                    var backingValue = target._AvailableAttemptActions;
                    target._AvailableAttemptActions = null;

                    if (!skipDefaults)
                    {
                        target.AvailableAttemptActions.Clear();
                    }

                    if (backingValue != null)
                    {
                        for (int i = 0; i < backingValue.Count; i++)
                        {
                            target.Realm.Add(backingValue[i], update);
                            target.AvailableAttemptActions.Add(backingValue[i]);
                        }
                    }
                }

                if (!skipDefaults || target._AvailableAttemptResults != null)
                {
                    var backingValue = target._AvailableAttemptResults;
                    target._AvailableAttemptResults = null;

                    if (!skipDefaults)
                    {
                        target.AvailableAttemptResults.Clear();
                    }

                    if (backingValue != null)
                    {
                        for (int i = 0; i < backingValue.Count; i++)
                        {
                            target.Realm.Add(backingValue[i], update);
                            target.AvailableAttemptResults.Add(backingValue[i]);
                        }
                    }
                }

                if (!skipDefaults || target._AvailableAttemptPhoneNumbers != null)
                {
                    var backingValue = target._AvailableAttemptPhoneNumbers;
                    target._AvailableAttemptPhoneNumbers = null;

                    if (!skipDefaults)
                    {
                        target.AvailableAttemptPhoneNumbers.Clear();
                    }

                    if (backingValue != null)
                    {
                        for (int i = 0; i < backingValue.Count; i++)
                        {
                            target.Realm.Add(backingValue[i], update);
                            target.AvailableAttemptPhoneNumbers.Add(backingValue[i]);
                        }
                    }
                }
            }

            [Preserve]
            public bool TryGetPrimaryKeyValue(RealmObject instance, out object value)
            {
                // The cast throws InvalidCastException if the instance is not an OrderMetadata.
                var target = (OrderMetadata)instance;

                // The boxed Id is the key value, and true tells the caller that a key exists.
                value = target.Id;
                return true;
            }

            [Preserve]
            public RealmHelper()
            {
            }
        }

        #endregion DatabaseBacking
    }
}
