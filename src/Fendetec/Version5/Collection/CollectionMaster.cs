/*
 * Declares plain data holders for collections, their attributes and types, tenants, applications,
 * users, aggregates and views, with no behavior beyond property storage. Only
 * CollectionAttributeMaster and CollectionList have constructors. The first creates its attribute
 * and collectionType objects, and the second creates its collectionAttribute, collectionType and
 * application lists. Every other list and nested object starts null until assigned.
 * CollectionTypeData is a name, id and type id triple shared by the collection lists of users,
 * aggregates and views.
 */
using System;
using System.Collections.Generic;

namespace Fendetec.Version5.Collection
{
    public class CollectionAttributeMaster
    {
        public string collectionTypeID { get; set; }
        public string tenantId { get; set; }
        public string createdBy { get; set; }
        public DateTime createdDate { get; set; }
        /// <summary>
        /// A public field rather than a property, unlike the other members; the constructor creates
        /// it, so it is not null on a new instance.
        /// </summary>
        public CollectionAttribute attribute;
        public CollectionType collectionType { get; set;}
        public CollectionAttributeMaster()
        {
            attribute = new CollectionAttribute();
            collectionType = new CollectionType();
        }

    }

    public class CollectionList
    {
        public List<CollectionAttribute> collectionAttribute { get; set; }
        public List<CollectionTypeData> collectionType { get; set; }
        public String lastModifiedby { get; set; }
        /// <summary>
        /// Held as text while createdDate is a DateTime, so the two are formatted and parsed
        /// differently.
        /// </summary>
        public String lastModifiedDate { get; set; }
        public List<ApplicationDetail> application { get; set; }
        /// <summary>
        /// tenantList and addList are not set by the constructor and stay null until assigned.
        /// </summary>
        public List<TenantDetail> tenantList { get; set; }
        public string acive_Inactive { get; set; }
        public string conditionalOperator { get; set; }
        public string createdBy { get; set; }
        public DateTime createdDate { get; set; }
        public CollectionInfo addList { get; set; }

        public CollectionList()
        {
            collectionAttribute = new List<CollectionAttribute>();
            collectionType = new List<CollectionTypeData>();
            application = new List<ApplicationDetail>();
        }
    }
    public class CollectionDetails
    {
        public CollectionAttribute collectionAttribute { get; set; }
        public List<ApplicationDetail> applicationList { get; set; }
        public List<TenantDetail> tenantList { get; set; }
        public List<CollectionAttribute> attributeList { get; set; }
        public List<CollectionTypeData> collectionTypeList { get; set; }

        public string collectionIconId { get; set; }

        public string collectionIconName { get; set; }

        public string collectionIconContent { get; set; }

    }
    public class CollectionType
    {

        public String collectionTypeName { get; set; }

        /// <summary>
        /// An Int32 here, while collectionTypeId in CollectionAttribute and CollectionInfo is a
        /// string, so moving a value between them needs a conversion.
        /// </summary>
        public Int32 collectionTypeId { get; set; }

        public String attributeId { get; set; }

        public String tenantName { get; set; }
        public String tenantId { get; set; }

        public String attributeName { get; set; }
        /// <summary>
        /// The type nests in itself, so one CollectionType can carry further CollectionType
        /// entries.
        /// </summary>
        public List<CollectionType> collectionTypeList { get; set; }
        public List<TenantDetail> tenantList { get; set; }

        public string actionType { get; set; }
        public string displayName { get; set; }

    }

    public class CollectionAttribute
    {
        public string attributeId { get; set; }

        public string attributeName { get; set; }

        public string attributeDisplayName { get; set; }

        public string collectionTypeId { get; set; }
    }


    public class CollectionTypeData
    {
        public string Name { get; set; }
        public string Id { get; set; }
        public string TypeId { get; set; }
    }

    public class ApplicationDetail
    {
        public string applicationId { get; set; }
        public string applicationName { get; set; }
    }

    public class TenantDetail
    {
        public string tenantId { get; set; }
        public string tenantName { get; set; }

        /// <summary>
        /// Stored as an int here but as a string in CollectionInfo.activeStatus.
        /// </summary>
        public int activeStatus { get; set; }

        public int tenantType { get; set; }
    }

    public class UserDetail
    {
        public string userId { get; set; }

        public string userName { get; set; }
        public string userloginId { get; set; }
    }

    public class CollectionInfo
    {
        public string collectionName { get; set; }
        public string collectionId { get; set; }
        public string collectionTypeId { get; set; }
        public string attributeId { get; set; }
        public string tenantId { get; set; }
        public string applicationId { get; set; }
        public string collectionDescription { get; set; }
        public string conditionoperator { get; set; }
        public string activeStatus { get; set; }
        public string actionType { get; set; }
    }


    public class CollectionUsers
    {
        public string userId { get; set; }
        public string tenantId { get; set; }
        public string collectionId { get; set; }
        /// <summary>
        /// The three lists have no initializer and start null.
        /// </summary>
        public List<UserDetail> selectUser { get; set; }
        public List<TenantDetail> tenants { get; set; }
        public List<CollectionTypeData> collections { get; set; }
        public string actionType { get; set; }
    }

    public class CollectionUsersList
    {
        public string user_kid { get; set; }
        public string user_lastname { get; set; }
        public string collectionId { get; set; }
    }

    public class AggregateCollection
    {
        public string aggregateCollectionId { get; set; }
        public string CollectionId { get; set; }

        /// <summary>
        /// Both lists hold CollectionTypeData entries, and neither is created on construction.
        /// </summary>
        public List<CollectionTypeData> collectionList { get; set; }
        public List<CollectionTypeData> aggregateList { get; set; }
        
    }

    public class Views
    {
        public string viewId { get; set; }
        public string collectionId { get; set; }
        /// <summary>
        /// Same shape as AggregateCollection: both lists start null and hold CollectionTypeData
        /// entries.
        /// </summary>
        public List<CollectionTypeData> collectionList { get; set; }
        public List<CollectionTypeData> viewList { get; set; }
    }

    

}
