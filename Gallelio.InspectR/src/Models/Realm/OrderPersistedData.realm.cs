/*
 * Records an order code as the string primary key of a Realm object. The code is held in a field
 * until the object is managed and in the database after that. The nested helper copies nothing in
 * CopyToRealm and supplies OrderCode as the primary key value.
 */
using Realms;

namespace Gallelio.InspectR.Models.Realm
{
    [Preserve(AllMembers = true)]
    [Woven(typeof(OrderPersistedData.RealmHelper))]    
    public class OrderPersistedData : RealmObject
    {
        #region DatabaseBacking

        private string _OrderCode;

        [PrimaryKey]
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
                    // Written through the unique-value setter because OrderCode is the primary
                    // key.
                    SetStringValueUnique("OrderCode", value);
                }
            }
        }

        [Preserve]
        public OrderPersistedData()
        {
        }

        private class RealmHelper : IRealmObjectHelper
        {
            public RealmObject CreateInstance()
            {
                return new OrderPersistedData();
            }

            [Preserve]
            public void CopyToRealm(RealmObject instance, bool update, bool skipDefaults)
            {
                // Only the cast happens here. The single property is the key, which is reported by
                // TryGetPrimaryKeyValue rather than copied.
                var target = (OrderPersistedData)instance;
            }

            [Preserve]
            public bool TryGetPrimaryKeyValue(RealmObject instance, out object value)
            {
                var target = (OrderPersistedData)instance;

                // A null OrderCode is passed on as a null key, still with true.
                value = target.OrderCode;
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
