using System.Collections.Generic;
using Fendetec.Version5.Collection;


namespace Fendetec.Version5.Security
{
    /// <summary>
    /// Class for the elements required to save the attribute security type
    /// </summary>
    public class AttributeElements
    {
        /// <summary>
        /// Attribute id
        /// </summary>
        public string attributeid { get; set; }
        /// <summary>
        /// Attribute name
        /// </summary>
        public string attributename { get; set; }
        /// <summary>
        /// Attribute Display name
        /// </summary>
        public string attributeDisplayName { get; set; }
        /// <summary>
        /// Collections associated with the attribute
        /// </summary>
        public List<collectionElements> collections { get; set; }
    }
    /// <summary>
    /// Class for the elements required to save the collection security type
    /// </summary>
    public class collectionElements
    {
        /// <summary>
        /// Collectio id
        /// </summary>
        public string collectionid { get; set; }
        /// <summary>
        /// Collection Type id
        /// </summary>
        public string collectionTypeId { get; set; }
        /// <summary>
        /// Collection name
        /// </summary>
        public string collectionname { get; set; }
    }
    /// <summary>
    /// Class for the elements required to save the security type
    /// </summary>
    public class SecurityData
    {
        /// <summary>
        /// Security Type - attribute, collection or user
        /// </summary>
        public string securityType { get; set; }
        /// <summary>
        /// Object Type - form, object type or collection type
        /// </summary>
        public string objectType { get; set; }
        /// <summary>
        /// Object id - form id, object type id or collection type id
        /// </summary>
        public string objectId { get; set; }
        /// <summary>
        /// Object Module Type - artwork, dms, cms or hub
        /// </summary>
        public string objectModuleType { get; set; }
        /// <summary>
        /// Security Objects - based on the security type
        /// </summary>
        public string securityXml { get; set; }
        /// <summary>
        /// Security objects if the security type is collection
        /// </summary>
        public List<CollectionType> collectionSecurity { get; set; }
        /// <summary>
        /// Security objects if the security type is user
        /// </summary>
        public List<UserType> userSecurity { get; set; }
    }
    /// <summary>
    /// Class for the elements required to save the security type collection
    /// </summary>
    public class CollectionType
    {
        /// <summary>
        /// Attribute id
        /// </summary>
        public string attributeId { get; set; }
        /// <summary>
        /// Attribute name
        /// </summary>
        public string attributeName { get; set; }
        /// <summary>
        /// Collection id
        /// </summary>
        public string collectionId { get; set; }
        /// <summary>
        /// Collection name
        /// </summary>
        public string collectionName { get; set; }
        /// <summary>
        /// User id
        /// </summary>
        public string userId { get; set; }
        /// <summary>
        /// User name
        /// </summary>
        public string userName { get; set; }
        /// <summary>
        /// Collection Security level
        /// </summary>
        public string securityType { get; set; }
    }
    /// <summary>
    /// Class for the elements required to save the security type user
    /// </summary>
    public class UserType
    {
        /// <summary>
        /// User id
        /// </summary>
        public string userId { get; set; }
        /// <summary>
        /// User name
        /// </summary>
        public string userName { get; set; }
        /// <summary>
        /// User Security level
        /// </summary>
        public string securityType { get; set; }
    }
    /// <summary>
    /// Security configuration - Class for the basic elements of a security configuration
    /// </summary>
    public class SecurityElements
    {
        /// <summary>
        /// Object type - form, object type or collection type
        /// </summary>
        public string objectType { get; set; }
        /// <summary>
        /// Object  id - form id, object type id or collection type id
        /// </summary>
        public string objectId { get; set; }
        /// <summary>
        /// Security objects - based on the security type
        /// </summary>
        public string securityXml { get; set; }
        /// <summary>
        /// Security objects if the security type is attribute
        /// </summary>
        public List<AttributeElements> attributes;
        /// <summary>
        /// Security objects if the security type is user
        /// </summary>
        public List<UserDetail> users;
        /// <summary>
        /// Security levels - full control, read, write or modify
        /// </summary>
        public permission_Type securityLevel { get; set; }
    }
    /// <summary>
    /// Security configuration element 
    /// </summary>
    public class applSecurity
    {
        /// <summary>
        /// Security id configured
        /// </summary>
        public string securityId { get; set; }
        /// <summary>
        /// Object id
        /// </summary>
        public string objectId { get; set; }
        /// <summary>
        /// Object type - form, object type or collection type
        /// </summary>
        public string objectType { get; set; }
        /// <summary>
        /// Permission type 
        /// </summary>
        public int permissionType { get; set; }
        /// <summary>
        /// Primary value
        /// </summary>
        public int primaryValue { get; set; }
        /// <summary>
        /// Secondary value
        /// </summary>
        public int secondaryValue { get; set; }
        /// <summary>
        /// Security type configured
        /// </summary>
        public string securityType { get; set; }
        /// <summary>
        /// Tenant id of the user
        /// </summary>
        public string tenantId { get; set; }
        /// <summary>
        /// User id / Collection id / Attribute id
        /// </summary>
        public string user_collection { get; set; }
        /// <summary>
        /// Collection type id
        /// </summary>
        public string user_collection_id { get; set; }
        /// <summary>
        /// Object module type - artwork, dms, cms or hub
        /// </summary>
        public string objectModuleType { get; set; }
        /// <summary>
        /// Collection type - admin, user or workflow
        /// </summary>
        public string user_attribute_type { get; set; }
    }
    /// <summary>
    /// Application security configuration elements
    /// </summary>
    public class applicationUsers
    {
        /// <summary>
        /// Application id
        /// </summary>
        public string applicationId { get; set; }
        /// <summary>
        /// Application name
        /// </summary>
        public string applicationName { get; set; }
        /// <summary>
        /// Primary box id
        /// </summary>
        public string primarBoxid { get; set; }
        /// <summary>
        /// Primary repository id
        /// </summary>
        public string primarRepositoryId { get; set; }
        /// <summary>
        /// DMS security
        /// </summary>
        public int DMSSecurity { get; set; }
        /// <summary>
        /// Is DMS enabled
        /// </summary>
        public bool hasDMS;
        /// <summary>
        /// Is Workflow enabled
        /// </summary>
        public bool hasWorkflow;
        /// <summary>
        /// Is Report enabled
        /// </summary>
        public bool hasReport;
    }
    /// <summary>
    /// This type declares no members, so any instance carries no data, and serializing one gives an
    /// empty object.
    /// </summary>
    public class SecurityParams
    {

    }
    /// <summary>
    /// PAM Security Elements
    /// </summary>
    public class ExtendedDMS
    {
        /// <summary>
        /// These are public fields rather than properties, unlike most members in this file. Code
        /// that reflects over properties only will not see them.
        /// </summary>
        public bool update;
        /// <summary>
        /// Each flag defaults to false, so a newly constructed instance grants no document action
        /// until a flag is set.
        /// </summary>
        public bool upload;
        /// <summary>
        /// Nothing in this type ties download to viewDMS. Code that wants download to imply view
        /// must check both flags itself.
        /// </summary>
        public bool download;
        /// <summary>
        /// Share is independent of the other flags here. Setting it alone leaves update, upload and
        /// download false.
        /// </summary>
        public bool share;
        /// <summary>
        /// Annotation viewing is a separate flag from viewDMS, so either can be true while the
        /// other is false.
        /// </summary>
        public bool viewAnnotation;
        /// <summary>
        /// Document viewing is kept as its own flag rather than derived from the others. All six
        /// flags are read independently.
        /// </summary>
        public bool viewDMS;
    }
    /// <summary>
    /// PAM Security Elements
    /// </summary>
    public class WorkflowPermission
    {
        /// <summary>
        /// These workflow flags are plain public fields that start false. A default instance
        /// permits no workflow action.
        /// </summary>
        public bool view_Approve;
        /// <summary>
        /// Initiate does not imply view_Approve or any other flag. Each action must be set
        /// explicitly.
        /// </summary>
        public bool initiate;
        /// <summary>
        /// Fullcontrol is stored beside the specific actions and does not set them. Code granting
        /// full control must set or check the other flags as well.
        /// </summary>
        public bool fullcontrol;
        /// <summary>
        /// Terminate, move and forward are independent of initiate, so a user may be allowed to
        /// stop a workflow they could not start.
        /// </summary>
        public bool terminate;
        /// <summary>
        /// Move is a separate flag from forward. Neither implies the other.
        /// </summary>
        public bool move;
        /// <summary>
        /// Forward is the last of six independent flags, all false by default.
        /// </summary>
        public bool forward;
    }
    /// <summary>
    /// PAM Security Elements
    /// </summary>
    public class ApplicationViews
    {
        /// <summary>
        /// HasAccess is held separately from the read, write, modify and fullControl levels. A
        /// false hasAccess does not clear the other flags.
        /// </summary>
        public bool hasAccess;
        /// <summary>
        /// These view levels mirror the full control, read, write and modify security levels named
        /// on SecurityElements, but as independent booleans rather than one permission_Type value.
        /// </summary>
        public bool read;
        /// <summary>
        /// Write does not set read. A consumer treating levels as cumulative must apply that
        /// ordering itself.
        /// </summary>
        public bool write;
        /// <summary>
        /// Modify is stored alone. All flags default to false on construction.
        /// </summary>
        public bool modify;
        /// <summary>
        /// FullControl does not set the lower flags.
        /// </summary>
        public bool fullControl;
    }
}
