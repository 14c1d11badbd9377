/*
 * Describes one photo of an order as a Realm object keyed by an integer Id. It holds file and
 * thumbnail paths and sources, upload state, a file id, a sequence number, a linked label and a
 * system-image flag. Each stored property uses its field while unmanaged and its database column
 * once managed. Orders that link this photo through Order.Photos are exposed as a backlink query,
 * and Order narrows that query to one result. When the photo is added to a realm, the nested
 * helper copies the fields into the row, adds the label before linking it, and resets the cached
 * backlink query.
 */
using System.Linq;
using Realms;

namespace Gallelio.InspectR.Models.Realm
{
    [Preserve(AllMembers = true)]
    [Woven(typeof(OrderPhoto.RealmHelper))]    
    public class OrderPhoto : RealmObject
    {
        #region DatabaseBacking

        /// <summary>
        /// Backing fields hold values only while the photo is unmanaged. CopyToRealm reads them
        /// once when the photo is added to a realm.
        /// </summary>
        private int _Id;
        private string _OrderCode;
        private string _FilePath;
        private string _ThumbFilePath;
        private string _ImageSource;
        private string _ThumbImageSource;
        private bool _HasBeenUploaded;
        private string _BfileId;
        private int _Sequence;
        private PhotoLabel _Label;
        private bool _IsSystemImage;
        /// <summary>
        /// Caches the backlink query. It holds an empty query while unmanaged and is reset in
        /// CopyToRealm.
        /// </summary>
        private IQueryable<Order> _Orders;

        [PrimaryKey]
        [Preserve]
        [global::Realms.WovenPropertyAttribute]
        public int Id
        {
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
                    // Id is the primary key, so the unique-value setter is used.
                    SetRealmIntegerValueUnique<int>("Id", value);
                }
            }
        }

        /// <summary>
        /// Indexed lets Realm find photos by order code without scanning every row.
        /// </summary>
        [Indexed]
        [Preserve]
        [global::Realms.WovenPropertyAttribute]
        public string OrderCode
        {
            get { return IsManaged ? GetStringValue("OrderCode") : _OrderCode; }
            set
            {
                if (IsManaged == false)
                {
                    _OrderCode = value;
                    RaisePropertyChanged("OrderCode");
                }
                else
                {
                    SetStringValue("OrderCode", value);
                }
            }
        }

        [Preserve]
        [global::Realms.WovenPropertyAttribute]
        public string FilePath
        {
            get { return IsManaged ? GetStringValue("FilePath") : _FilePath; }
            set
            {
                if (IsManaged == false)
                {
                    _FilePath = value;
                    RaisePropertyChanged("FilePath");
                }
                else
                {
                    SetStringValue("FilePath", value);
                }
            }
        }

        [Preserve]
        [global::Realms.WovenPropertyAttribute]
        public string ThumbFilePath
        {
            get { return IsManaged ? GetStringValue("ThumbFilePath") : _ThumbFilePath; }
            set
            {
                if (IsManaged == false)
                {
                    _ThumbFilePath = value;
                    RaisePropertyChanged("ThumbFilePath");
                }
                else
                {
                    SetStringValue("ThumbFilePath", value);
                }
            }
        }

        [Preserve]
        [global::Realms.WovenPropertyAttribute]
        public string ImageSource
        {
            get { return IsManaged ? GetStringValue("ImageSource") : _ImageSource; }
            set
            {
                if (IsManaged == false)
                {
                    _ImageSource = value;
                    RaisePropertyChanged("ImageSource");
                }
                else
                {
                    SetStringValue("ImageSource", value);
                }
            }
        }

        [Preserve]
        [global::Realms.WovenPropertyAttribute]
        public string ThumbImageSource
        {
            get { return IsManaged ? GetStringValue("ThumbImageSource") : _ThumbImageSource; }
            set
            {
                if (IsManaged == false)
                {
                    _ThumbImageSource = value;
                    RaisePropertyChanged("ThumbImageSource");
                }
                else
                {
                    SetStringValue("ThumbImageSource", value);
                }
            }
        }

        [Preserve]
        [global::Realms.WovenPropertyAttribute]
        public bool HasBeenUploaded
        {
            get { return IsManaged ? GetBooleanValue("HasBeenUploaded") : _HasBeenUploaded; }
            set
            {
                if (IsManaged == false)
                {
                    _HasBeenUploaded = value;
                    RaisePropertyChanged("HasBeenUploaded");
                }
                else
                {
                    SetBooleanValue("HasBeenUploaded", value);
                }
            }
        }

        [Preserve]
        [global::Realms.WovenPropertyAttribute]
        public string BfileId
        {
            get { return IsManaged ? GetStringValue("BfileId") : _BfileId; }
            set
            {
                if (IsManaged == false)
                {
                    _BfileId = value;
                    RaisePropertyChanged("BfileId");
                }
                else
                {
                    SetStringValue("BfileId", value);
                }
            }
        }

        [Preserve]
        [global::Realms.WovenPropertyAttribute]
        public int Sequence
        {
            // A managed read comes back as RealmInteger<int> and is cast to int.
            get { return IsManaged ? (int)GetRealmIntegerValue<int>("Sequence") : _Sequence; }
            set
            {
                if (IsManaged == false)
                {
                    _Sequence = value;
                    RaisePropertyChanged("Sequence");
                }
                else
                {
                    SetRealmIntegerValue<int>("Sequence", value);
                }
            }
        }

        [Preserve]
        [global::Realms.WovenPropertyAttribute]
        public PhotoLabel Label
        {
            // A managed read returns the PhotoLabel object linked in the database rather than the
            // field.
            get { return IsManaged ? GetObjectValue<PhotoLabel>("Label") : _Label; }
            set
            {
                if (IsManaged == false)
                {
                    _Label = value;
                    RaisePropertyChanged("Label");
                }
                else
                {
                    SetObjectValue("Label", value);
                }
            }
        }

        [Preserve]
        [global::Realms.WovenPropertyAttribute]
        public bool IsSystemImage
        {
            get { return IsManaged ? GetBooleanValue("IsSystemImage") : _IsSystemImage; }
            set
            {
                if (IsManaged == false)
                {
                    _IsSystemImage = value;
                    RaisePropertyChanged("IsSystemImage");
                }
                else
                {
                    SetBooleanValue("IsSystemImage", value);
                }
            }
        }

        [Backlink(nameof(Order.Photos))]
        [Preserve]
        [global::Realms.WovenPropertyAttribute]
        public IQueryable<Order> Orders
        {
            get
            {
                if (_Orders == null)
                {
                    // Managed, the query finds every Order whose Photos list contains this photo.
                    // Unmanaged, no links can exist yet, so the query is empty.
                    _Orders = IsManaged ? this.GetBacklinks<Order>("Orders") : Enumerable.Empty<Order>().AsQueryable();
                }
                
                return _Orders;
            }
        }

        [Ignored]
        public Order Order => Orders?.SingleOrDefault();

        protected override void OnPropertyChanged(string propertyName)
        {
            base.OnPropertyChanged(propertyName);

            // Order is computed from Orders, so a change to Orders also announces a change to
            // Order for anything bound to it.
            if (propertyName == nameof(Orders))
            {
                RaisePropertyChanged(nameof(Order));
            }
        }

        [Preserve]
        public OrderPhoto()
        {
        }

        private class RealmHelper : IRealmObjectHelper
        {
            public RealmObject CreateInstance()
            {
                return new OrderPhoto();
            }

            [Preserve]
            public void CopyToRealm(RealmObject instance, bool update, bool skipDefaults)
            {
                // The setters below copy each field into the managed row. With skipDefaults true,
                // fields still at null, false or 0 are skipped and the column keeps its value.
                var target = (OrderPhoto)instance;

                if (!skipDefaults || target._OrderCode != null)
                {
                    target.OrderCode = target._OrderCode;
                }

                if (!skipDefaults || target._FilePath != null)
                {
                    target.FilePath = target._FilePath;
                }

                if (!skipDefaults || target._ThumbFilePath != null)
                {
                    target.ThumbFilePath = target._ThumbFilePath;
                }

                if (!skipDefaults || target._ImageSource != null)
                {
                    target.ImageSource = target._ImageSource;
                }

                if (!skipDefaults || target._ThumbImageSource != null)
                {
                    target.ThumbImageSource = target._ThumbImageSource;
                }

                if (!skipDefaults || target._HasBeenUploaded != default(bool))
                {
                    target.HasBeenUploaded = target._HasBeenUploaded;
                }

                if (!skipDefaults || target._BfileId != null)
                {
                    target.BfileId = target._BfileId;
                }

                if (!skipDefaults || target._Sequence != default(int))
                {
                    target.Sequence = target._Sequence;
                }

                // The label is added to the realm first (updating an existing one when update is
                // true), so the link set on the next line points at a managed object.
                if (target._Label != null)
                {
                    target.Realm.Add(target._Label, update);
                }
                // Assigned regardless of skipDefaults, so a null label is written as no link.
                target.Label = target._Label;

                if (!skipDefaults || target._IsSystemImage != default(bool))
                {
                    target.IsSystemImage = target._IsSystemImage;
                }

                // Drops the empty unmanaged query cached by the getter, so the next read of Orders
                // builds the live backlink query.
                target._Orders = null;
            }

            [Preserve]
            public bool TryGetPrimaryKeyValue(RealmObject instance, out object value)
            {
                var target = (OrderPhoto)instance;

                // Id is not copied in CopyToRealm; this boxed value is what serves as the key.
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
