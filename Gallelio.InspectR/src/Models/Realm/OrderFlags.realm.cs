/*
 * Holds one set of order status values as a Realm object with no primary key: type, whether an
 * appointment is needed and its time, ticket-printed and rejected flags, a version number, a sort
 * key and a list of ordered supplements. While the object is unmanaged, each property reads and
 * writes its private field. Once IsManaged is true, each property goes to the database instead.
 * When the object is added to a realm, the nested helper named in the Woven attribute copies the
 * field values through the setters into the stored row, adding each supplement to the realm before
 * linking it.
 */
using System;
using System.Collections.Generic;
using Realms;

namespace Gallelio.InspectR.Models.Realm
{
    [Preserve(AllMembers = true)]
    [Woven(typeof(OrderFlags.RealmHelper))]    
    public class OrderFlags : RealmObject
    {
        #region DatabaseBacking

        /// <summary>
        /// Backing fields hold values only while the object is unmanaged. After it is added to a
        /// realm the properties ignore them, except that CopyToRealm reads them once to move their
        /// values into the database.
        /// </summary>
        private string _Type;
        private bool _AppointmentNeeded;
        private bool _OrderTicketPrinted;
        private bool _Rejected;
        private DateTimeOffset? _AppointmentDateTime;
        private int _SystemVersion;
        private string _SortTime;
        private IList<Supplement> _SupplementsOrdered;

        [Preserve]
        [global::Realms.WovenPropertyAttribute]
        public string Type
        {
            // Reads the stored column when managed and the field otherwise, so a value set before
            // adding stays local until CopyToRealm copies it.
            get { return IsManaged ? GetStringValue("Type") : _Type; }
            set
            {
                // Only the unmanaged branch raises the change event here. The managed branch
                // writes straight to the column named by the string, which must match the property
                // name.
                if (IsManaged == false)
                {
                    _Type = value;
                    RaisePropertyChanged("Type");
                }
                else
                {
                    SetStringValue("Type", value);
                }
            }
        }

        [Preserve]
        [global::Realms.WovenPropertyAttribute]
        public bool AppointmentNeeded
        {
            get { return IsManaged ? GetBooleanValue("AppointmentNeeded") : _AppointmentNeeded; }
            set
            {
                if (IsManaged == false)
                {
                    _AppointmentNeeded = value;
                    RaisePropertyChanged("AppointmentNeeded");
                }
                else
                {
                    SetBooleanValue("AppointmentNeeded", value);
                }
            }
        }

        [Preserve]
        [global::Realms.WovenPropertyAttribute]
        public bool OrderTicketPrinted
        {
            get { return IsManaged ? GetBooleanValue("OrderTicketPrinted") : _OrderTicketPrinted; }
            set
            {
                if (IsManaged == false)
                {
                    _OrderTicketPrinted = value;
                    RaisePropertyChanged("OrderTicketPrinted");
                }
                else
                {
                    SetBooleanValue("OrderTicketPrinted", value);
                }
            }
        }

        [Preserve]
        [global::Realms.WovenPropertyAttribute]
        public bool Rejected
        {
            get { return IsManaged ? GetBooleanValue("Rejected") : _Rejected; }
            set
            {
                if (IsManaged == false)
                {
                    _Rejected = value;
                    RaisePropertyChanged("Rejected");
                }
                else
                {
                    SetBooleanValue("Rejected", value);
                }
            }
        }

        [Preserve]
        [global::Realms.WovenPropertyAttribute]
        public DateTimeOffset? AppointmentDateTime
        {
            // Null is a valid stored value here, which is why CopyToRealm writes this property
            // with no default check.
            get { return IsManaged ? GetNullableDateTimeOffsetValue("AppointmentDateTime") : _AppointmentDateTime; }
            set
            {
                if (IsManaged == false)
                {
                    _AppointmentDateTime = value;
                    RaisePropertyChanged("AppointmentDateTime");
                }
                else
                {
                    SetNullableDateTimeOffsetValue("AppointmentDateTime", value);
                }
            }
        }

        [Preserve]
        [global::Realms.WovenPropertyAttribute]
        public int SystemVersion
        {
            // A managed read comes back as RealmInteger<int> and is cast to plain int.
            get { return IsManaged ? (int)GetRealmIntegerValue<int>("SystemVersion") : _SystemVersion; }
            set
            {
                if (IsManaged == false)
                {
                    _SystemVersion = value;
                    RaisePropertyChanged("SystemVersion");
                }
                else
                {
                    SetRealmIntegerValue<int>("SystemVersion", value);
                }
            }
        }

        [Preserve]
        [global::Realms.WovenPropertyAttribute]
        public string SortTime
        {
            get { return IsManaged ? GetStringValue("SortTime") : _SortTime; }
            set
            {
                if (IsManaged == false)
                {
                    _SortTime = value;
                    RaisePropertyChanged("SortTime");
                }
                else
                {
                    SetStringValue("SortTime", value);
                }
            }
        }

        [Preserve]
        [global::Realms.WovenPropertyAttribute]
        public IList<Supplement> SupplementsOrdered
        {
            get
            {
                // The list is created once and cached. Unmanaged, it is a plain empty List that
                // collects items before adding; managed, it is the live database list.
                if (_SupplementsOrdered == null)
                {
                    _SupplementsOrdered = IsManaged ? GetListValue<Supplement>("SupplementsOrdered") : new List<Supplement>();
                }
                
                return _SupplementsOrdered;
            }
        }

        [Preserve]
        public OrderFlags()
        {
        }

        /// <summary>
        /// Realm uses this helper to build instances and to copy an unmanaged object's state into
        /// its new row.
        /// </summary>
        private class RealmHelper : IRealmObjectHelper
        {
            public RealmObject CreateInstance()
            {
                return new OrderFlags();
            }

            [Preserve]
            public void CopyToRealm(RealmObject instance, bool update, bool skipDefaults)
            {
                // The setters below only reach storage if the object is managed by now; each
                // copies the value still held in its matching field.
                var target = (OrderFlags)instance;

                // With skipDefaults true, a field still at its default (null, false or 0) is not
                // written, so the column keeps whatever it already holds. With skipDefaults false,
                // every field is written.
                if (!skipDefaults || target._Type != null)
                {
                    target.Type = target._Type;
                }

                if (!skipDefaults || target._AppointmentNeeded != default(bool))
                {
                    target.AppointmentNeeded = target._AppointmentNeeded;
                }

                if (!skipDefaults || target._OrderTicketPrinted != default(bool))
                {
                    target.OrderTicketPrinted = target._OrderTicketPrinted;
                }

                if (!skipDefaults || target._Rejected != default(bool))
                {
                    target.Rejected = target._Rejected;
                }

                // Written unconditionally, so a null appointment time is copied whatever
                // skipDefaults is.
                target.AppointmentDateTime = target._AppointmentDateTime;

                if (!skipDefaults || target._SystemVersion != default(int))
                {
                    target.SystemVersion = target._SystemVersion;
                }

                if (!skipDefaults || target._SortTime != null)
                {
                    target.SortTime = target._SortTime;
                }

                if (!skipDefaults || target._SupplementsOrdered != null)
                {
                    // The local list is taken aside and the field cleared, so the getter calls
                    // below fetch the managed list instead of returning the cached local one.
                    var backingValue = target._SupplementsOrdered;
                    target._SupplementsOrdered = null;

                    if (!skipDefaults)
                    {
                        // A full copy clears the managed list first so it ends up holding exactly
                        // the local items. With skipDefaults, existing entries stay and items are
                        // appended.
                        target.SupplementsOrdered.Clear();
                    }

                    if (backingValue != null)
                    {
                        for (int i = 0; i < backingValue.Count; i++)
                        {
                            // Each supplement is added to the realm (updated if update is true)
                            // before it is linked. For example, two local supplements become two
                            // stored objects and two list entries, while an empty local list
                            // leaves the managed list empty after the clear.
                            target.Realm.Add(backingValue[i], update);
                            target.SupplementsOrdered.Add(backingValue[i]);
                        }
                    }
                }
            }

            [Preserve]
            public bool TryGetPrimaryKeyValue(RealmObject instance, out object value)
            {
                // The class has no [PrimaryKey] property, so this always reports that there is no
                // key.
                value = null;
                return false;
            }

            [Preserve]
            public RealmHelper()
            {
            }
        }

        #endregion DatabaseBacking
    }
}
