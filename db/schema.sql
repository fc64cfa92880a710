-- The product's tables, in plain T-SQL: only the tables and columns that the code reads or writes.

create table portal_tenant (
  tenant_id varchar(30) not null primary key,
  tenant_name nvarchar(200) not null,
  company_id varchar(30) not null,
  locale varchar(20) null,
  locale_id varchar(10) null,
  licensed_users int not null,
  utc_flag int not null default 0,
  cfr_flag int not null default 0,
  pharma_flag int not null default 0
)
go

create table tenant_db (
  tenant_id varchar(30) not null primary key,
  tenantdbid varchar(30) not null
)
go

create table portal_languages (
  locale_id varchar(10) not null primary key,
  language_name nvarchar(100) not null,
  culture varchar(20) not null
)
go

create table portal_user (
  user_kid varchar(30) not null primary key,
  user_id_fendetec nvarchar(100) not null,
  user_id_nt nvarchar(100) null,
  user_lastname nvarchar(200) null,
  user_mailid nvarchar(200) null,
  tenant_id varchar(30) not null,
  kusertype int not null,
  user_isactivated int not null,
  user_locked int not null default 0,
  user_password nvarchar(400) not null,
  password_setdate datetime null,
  securityquestion nvarchar(50) not null default '',
  language_id varchar(10) null,
  locale_id varchar(10) null,
  user_culture varchar(20) null,
  stylesheet nvarchar(100) null,
  dob varchar(20) null,
  doj varchar(20) null,
  employeeid nvarchar(50) null,
  sex varchar(10) null,
  mobileno varchar(30) null,
  location_id varchar(30) null,
  department_id varchar(30) null,
  timezone int null
)
go

create table portal_session (
  session_id varchar(30) not null primary key,
  user_kid varchar(30) not null,
  company_id varchar(30) not null,
  session_logged_in_time datetime not null
)
go

create table portal_user_incorrect (
  user_kid varchar(30) not null,
  attempt_date datetime not null
)
go

create table portal_passwordhistory (
  user_kid varchar(30) not null,
  user_password nvarchar(400) not null,
  created_date datetime not null
)
go

create table portal_passwordpolicy (
  tenant_id varchar(30) not null primary key,
  password_expirein int not null,
  password_history int not null,
  password_length int not null,
  password_alphanumeric varchar(1) not null,
  password_uppercase varchar(1) not null,
  password_special varchar(1) not null,
  password_incorrect int not null,
  pwd_reset_attempt int not null
)
go

create table portal_securityquestion (
  question_id varchar(30) not null primary key,
  question nvarchar(400) not null
)
go

create table portal_roleuser (
  role_id varchar(30) not null,
  user_kid varchar(30) not null,
  tenant_id varchar(30) null
)
go

create table portal_msg_email_template (
  template_id varchar(30) not null primary key,
  template_name nvarchar(200) not null,
  message_body ntext not null
)
go

create table portal_msg_email (
  mail_id varchar(30) not null primary key,
  to_address nvarchar(4000) not null,
  from_address nvarchar(500) not null,
  cc_address nvarchar(4000) null,
  bcc_address nvarchar(4000) null,
  subject nvarchar(1000) not null,
  body ntext not null,
  attachment nvarchar(4000) null,
  priority int not null,
  status int not null,
  objectxml ntext null,
  tenant_id varchar(30) null,
  created_date datetime not null
)
go

create procedure msg_addEmail
  @mail_id varchar(30), @to_address nvarchar(4000), @from_address nvarchar(500), @cc_address nvarchar(4000),
  @bcc_address nvarchar(4000), @subject nvarchar(1000), @body ntext, @attachment nvarchar(4000), @priority int,
  @status int, @objectxml ntext, @tenant_id varchar(30)
as
begin
  insert into portal_msg_email (mail_id, to_address, from_address, cc_address, bcc_address, subject, body, attachment, priority, status, objectxml, tenant_id, created_date)
  values (@mail_id, @to_address, @from_address, @cc_address, @bcc_address, @subject, @body, @attachment, @priority, @status, @objectxml, @tenant_id, getdate());
end
go

create table artwork_notification (
  notification_id int not null,
  notification_Time datetime not null,
  objectid varchar(30) null,
  userkid varchar(30) null,
  view_Status int not null,
  moduletype varchar(10) null,
  modulename varchar(50) null
)
go

create table artwork_usersetting (
  userkid varchar(30) not null primary key,
  link_valid int not null,
  unique_number int not null default 0
)
go

-- J10 masters: the user's time zone (user.gettimezone)
create table portal_geo (
  geo_index int not null primary key,
  geo_time decimal(5,2) not null,
  geo_display nvarchar(50) not null,
  geo_place nvarchar(200) null
)
go

-- J15 reports
create table appl_master (
  appl_id varchar(30) not null primary key,
  appl_name nvarchar(200) not null,
  disp_name nvarchar(200) null,
  version_no int null,
  tenant_id varchar(30) not null,
  default_flag int null
)
go

create table appl_version (
  version_id varchar(30) not null primary key,
  appl_id varchar(30) not null,
  version_no int null
)
go

create table appl_primary_repository (
  appl_version_id varchar(30) not null,
  repository_id varchar(30) not null,
  box_id varchar(30) not null,
  folder_id varchar(30) not null,
  tenant_id varchar(30) not null,
  search_id varchar(30) null
)
go

create table appl_link_data (
  version_id varchar(30) not null,
  object_type varchar(10) not null,
  link_data varchar(30) not null
)
go

create table application_contenttype_map (
  applicationid varchar(30) not null,
  contenttypeid varchar(30) not null,
  tenantid varchar(30) not null
)
go

create table kb_contenttype_items (
  content_typeid varchar(30) not null,
  item_id varchar(30) not null,
  item_type varchar(10) null
)
go

create table form_version (
  version_id varchar(30) not null primary key,
  form_name nvarchar(200) null,
  table_name varchar(100) not null,
  form_id varchar(30) null,
  form_model ntext null,
  tenant_id varchar(30) null,
  version_no int null
)
go

create table form_parameter (
  form_version_id varchar(30) not null,
  parameter_id varchar(30) null,
  display_type int null,
  element_id varchar(100) not null,
  column_name varchar(200) not null,
  isattribute int not null,
  iscollection int not null,
  collection_attribute_id varchar(30) null,
  parent varchar(100) null,
  display_name nvarchar(200) null,
  element_type varchar(50) null,
  isrepeat int null,
  classification_name nvarchar(200) null
)
go

create table form_data_master (
  master_id varchar(30) not null primary key,
  form_data_id varchar(30) not null,
  form_version_id varchar(30) null,
  model_xml ntext null,
  current_versionno int null,
  lastcheckedinversion int null,
  datastatus int null,
  lastcheckedoutby varchar(30) null,
  created_by varchar(30) null,
  created_date datetime null
)
go

-- the data table of form version FRV000000000000000000000000001 and the table of its repeated field "market"
create table f_v5appform_v1 (
  form_data_id varchar(30) not null primary key,
  assetversionname nvarchar(200) null,
  brand nvarchar(200) null,
  assettypevid varchar(30) null,
  description nvarchar(1000) null,
  smtag_file_type nvarchar(100) null
)
go

create table f_v5appform_v1_market (
  form_data_id varchar(30) not null,
  market varchar(30) null
)
go

create table portal_collection_attribute_master (
  attribute_id varchar(30) not null primary key,
  displayname nvarchar(200) not null,
  attributename nvarchar(200) null,
  collectiontypeid varchar(30) null,
  tenant_id varchar(30) null,
  created_by varchar(30) null,
  created_date datetime null
)
go

create table portal_collection_list (
  collection_id varchar(30) not null primary key,
  collectionname nvarchar(200) not null,
  attribute_id varchar(30) not null,
  collectiontypeid int null,
  active varchar(1) null,
  tenant_id varchar(30) null,
  application_id varchar(30) null,
  description nvarchar(1000) null,
  operator varchar(10) null,
  collection_icon_id varchar(30) null,
  created_by varchar(30) null,
  created_date datetime null,
  lastmodifiedby varchar(30) null,
  lastmodified_date datetime null
)
go

create table asset_master (
  assetid varchar(30) not null primary key,
  issystem int not null,
  assetname nvarchar(200) null,
  applicationid varchar(30) null,
  currentversionno int null,
  active int null,
  indexasset varchar(1) null,
  issearch varchar(1) null,
  scope_objecttype int null,
  scope_objectid varchar(30) null,
  asset_parentversionid varchar(30) null,
  content_typeid varchar(30) null,
  tenant_id varchar(30) null
)
go

create table asset_version (
  assetid varchar(30) not null,
  assetname nvarchar(200) not null,
  versionid varchar(30) null,
  versionno int null,
  schemaxml ntext null,
  applicationid varchar(30) null,
  tenantid varchar(30) null,
  created_by varchar(30) null,
  created_date datetime null
)
go

create table kb_repository (
  repository_id varchar(30) not null primary key,
  repository_name nvarchar(200) null,
  storage_path nvarchar(1000) null,
  storage_type int null
)
go

create table kb_box (
  box_id varchar(30) not null primary key,
  tenant_id varchar(30) not null,
  repository_id varchar(30) null,
  box_name nvarchar(200) null,
  storage_path nvarchar(1000) null,
  storage_type int null,
  root_folderid varchar(30) null
)
go

create table kb_folder (
  folderid varchar(30) not null primary key,
  box_id varchar(30) not null,
  repository_id varchar(30) null,
  folder_name nvarchar(200) null,
  parent_folderid varchar(30) null,
  vpath nvarchar(1000) null,
  parent_id varchar(30) null,
  description nvarchar(400) null
)
go

create table kb_file (
  fileid varchar(30) not null primary key,
  folderid varchar(30) not null,
  binflag int not null default 0,
  added_date datetime not null,
  box_id varchar(30) null,
  repository_id varchar(30) null,
  file_name nvarchar(400) null,
  title nvarchar(400) null,
  description nvarchar(1000) null,
  extension varchar(20) null,
  content_typeid varchar(30) null,
  doctype int null,
  added_by varchar(30) null,
  current_state int null,
  currentversion int null,
  lastcheckedinby varchar(30) null,
  lastcheckedindate datetime null,
  lastcheckedinversion int null,
  lastcheckedoutby varchar(30) null,
  vpath nvarchar(1000) null,
  filesize int null,
  archive_status int null,
  viewurl nvarchar(1000) null
)
go

create table kb_contentdatalink (
  item_id varchar(30) not null,
  item_type varchar(10) not null,
  repository_id varchar(30) not null,
  master_id varchar(30) not null,
  version_id varchar(30) null
)
go

-- one row a month: dmonth 'January 2026', sdate its first second, edate its last
create table portal_date (
  dmonth varchar(30) not null,
  sdate datetime not null,
  edate datetime not null
)
go

create table wf_definition (
  definition_id varchar(30) not null primary key,
  definition_name nvarchar(200) not null,
  version_no int null,
  customscript_path nvarchar(400) null,
  tenant_id varchar(30) null,
  definition_createdate datetime null,
  definition_creator varchar(30) null,
  definition_mode int null,
  definition_limit int null,
  definition_duration int null,
  definition_duration_unit int null,
  definition_editedby varchar(30) null,
  definition_xml nvarchar(max) null,
  definition_version int null,
  def_category varchar(30) null,
  module_linked varchar(30) null,
  display_type int null,
  ishidden int null,
  image_path nvarchar(400) null,
  def_description nvarchar(1000) null,
  custom_scriptpath nvarchar(400) null,
  def_type int null,
  cur_versionid varchar(30) null,
  def_versionno int null,
  refered_dllpath nvarchar(400) null
)
go

create table wf_definition_activity (
  process_id varchar(30) not null,
  activity_id varchar(30) not null,
  activity_name nvarchar(200) not null,
  activity_type int not null,
  parallel int null,
  esignature int null
)
go

create table wf_package (
  package_id varchar(30) not null primary key,
  definition_id varchar(30) not null,
  tenant_id varchar(30) not null,
  package_status int not null,
  package_createddate datetime not null,
  package_completeddate datetime null,
  created_by varchar(30) null,
  package_name nvarchar(400) null,
  object_id varchar(30) null,
  object_type varchar(10) null,
  priority int null
)
go

create table wf_instance (
  instance_id varchar(30) not null primary key,
  package_id varchar(30) not null,
  process_id varchar(30) null,
  instance_status int null
)
go

create table wf_workitem (
  workitem_id varchar(30) null,
  instance_id varchar(30) not null,
  activity_id varchar(30) not null,
  activity_name nvarchar(200) not null,
  workitem_type int not null,
  workitem_status int not null,
  instance_no int not null,
  workitem_asd datetime null,
  workitem_aed datetime null
)
go

create table wf_workitem_history (
  workitem_history_id varchar(30) not null primary key,
  instance_id varchar(30) not null,
  activity_id varchar(30) not null,
  activity_name nvarchar(200) not null,
  workitem_type int not null,
  workitem_asd datetime null,
  workitem_aed datetime null,
  workitem_id varchar(30) null,
  instance_no int null,
  workitem_status int null
)
go

create table wf_participant_history (
  workitem_history_id varchar(30) not null,
  participant_name varchar(30) not null,
  participant_type int not null,
  participant_aed datetime null,
  transition_name nvarchar(200) null
)
go

create table artwork_checklistitems (
  checklistid varchar(30) not null primary key,
  name nvarchar(400) not null,
  displayname nvarchar(400) null,
  status bit null,
  description nvarchar(max) null,
  addedby varchar(30) null,
  addeddate datetime null,
  tenant_id varchar(30) null
)
go

create table artwork_checklist (
  package_id varchar(30) not null,
  checklist_itemid varchar(30) not null,
  action_status int not null,
  workitemid varchar(30) null,
  commit_status bit null,
  comments nvarchar(max) null,
  addedby varchar(30) null,
  addeddate datetime null,
  fileversionid varchar(30) null,
  activityname nvarchar(200) null,
  iteration int null
)
go

-- J13 tree and views, J14 dashboard
create table appl_module_tree (
  treeid varchar(30) not null primary key,
  module_id int not null,
  applicationid varchar(30) not null
)
go

-- a tree's labels: its root has level 1, the folders below it level 2 and 3
create table appl_tree_label (
  labelid varchar(30) not null primary key,
  tree_id varchar(30) not null,
  parent_labelid varchar(30) null,
  text nvarchar(200) not null,
  lid int not null,
  level int not null
)
go

-- the objects filed under a label: 2101 view, 2102 report, 1702 form, 9001 workflow
create table appl_treeitems (
  treeid varchar(30) not null,
  labelid varchar(30) not null,
  objectid varchar(30) not null,
  objecttype varchar(10) not null,
  order_id int not null
)
go

-- the objects a user may reach, through one of the user's security instances
create table portal_objectsecurity (
  objectid varchar(30) not null,
  user_kid varchar(30) not null,
  instance_id varchar(30) null
)
go

-- object_type 21: an application's security; Entity_type u (user) or c (no_of_col collections); Ext_perm bits 1 DMS, 2 workflow, 4 reports
create table appl_security (
  object_id varchar(30) not null,
  Security_id varchar(30) not null,
  Primary_perm varchar(1) not null,
  object_type varchar(10) null,
  Entity_type varchar(1) null,
  tenant_id varchar(30) null,
  Ext_perm int null,
  no_of_col int null
)
go

-- a view: its query is model/Query/CommandText of rs_xml; access_type 0 opens it to everyone
create table portal_sys_views (
  view_id varchar(30) not null primary key,
  view_name nvarchar(200) not null,
  display_name nvarchar(200) not null,
  object_type varchar(10) null,
  item_id varchar(30) null,
  relationship_id varchar(30) null,
  view_type varchar(10) null,
  tenant_id varchar(30) null,
  rs_xml nvarchar(max) null,
  rs_tempxml nvarchar(max) null,
  view_url nvarchar(400) null,
  openin int null,
  sqltype int not null default 1,
  access_type int not null default 0,
  disableexporttoexcel int null,
  createdby varchar(30) null
)
go

-- a view's columns; display_type 1 number, 2 text, 4 date
create table portal_sys_view_display_parameter (
  view_id varchar(30) not null,
  parameter_id varchar(30) not null,
  column_name varchar(100) not null,
  display_name nvarchar(200) not null,
  display_type int not null,
  hidden int not null default 0,
  width varchar(10) null,
  sort_direction varchar(4) null,
  order_id int not null,
  showlistparam varchar(1) null,
  showtileparam varchar(1) null,
  orderlist int null,
  ordertile int null
)
go

create table portal_sys_view_display_thumb (
  view_id varchar(30) not null,
  thumb_parameter_id varchar(30) not null,
  thumb_default_parameter_id varchar(30) not null,
  thumb_option int null
)
go

-- a view's saved filter: each row takes the caller's value named cond_exttype
create table portal_sys_view_input_parameter (
  view_id varchar(30) not null,
  parameter_id varchar(30) not null,
  condition_type varchar(10) not null,
  condition_extend varchar(10) null,
  condition_text nvarchar(200) null,
  cond_exttype varchar(50) not null,
  order_id int not null
)
go

create table portal_sys_reports (
  report_id varchar(30) not null primary key,
  report_name nvarchar(200) not null,
  report_url nvarchar(400) null,
  access_type int not null default 0
)
go

create table wf_participant (
  workitem_id varchar(30) not null,
  participant_name varchar(30) not null,
  participant_instance_id varchar(30) null,
  participant_id varchar(30) null,
  participant_type int null,
  participant_status int null,
  transition_id varchar(30) null,
  participant_aed datetime null
)
go

create table comments (
  commentid varchar(30) not null primary key,
  discussionid varchar(30) null,
  comments nvarchar(max) not null,
  added_by varchar(30) not null,
  added_date datetime not null,
  visibility varchar(1) null,
  discussiontitle nvarchar(400) null,
  replyto varchar(30) null,
  tenantid varchar(30) null
)
go

create table commentattributes (
  objectid varchar(30) not null,
  relatedobjectid varchar(30) null,
  relatedobjecttype varchar(10) null,
  relatedparentobjectid varchar(30) null,
  objecttype varchar(10) null
)
go

-- J16/J17/J27 DMS files: versions and their content on disk, content types, supported extensions, form data
-- versions, DMS rights, the search queue and asset types
create table kb_version (
  versionid varchar(30) not null primary key,
  fileid varchar(30) not null,
  version_no int not null,
  versiontitle nvarchar(400) null,
  status int not null,
  checkin_indate datetime null,
  user_kid varchar(30) null,
  published_date datetime null,
  contentguid varchar(32) null,
  archive_status int null,
  archive_substatus varchar(30) null,
  superseded_by varchar(30) null,
  created_date datetime null
)
go

-- storage_file: the content's file, relative to its box's storage path
create table kb_content (
  rowguid varchar(32) not null primary key,
  contentlength int not null,
  contenttype nvarchar(200) null,
  storage_file nvarchar(1000) not null,
  added_date datetime not null
)
go

-- the extensions the DMS stores
create table kb_contentmap (
  extension varchar(20) not null primary key,
  mimetype nvarchar(200) not null,
  doc_groupid varchar(30) null
)
go

create table kb_contenttypes (
  content_typeid varchar(30) not null primary key,
  type_name nvarchar(200) not null,
  description nvarchar(1000) null,
  category_type int null,
  viewable int null
)
go

-- an object's content types (object_type 2003 a folder); isdefault 1 is the one its new files take
create table kb_ref_contenttype (
  object_id varchar(30) not null,
  object_type varchar(10) not null,
  content_typeid varchar(30) not null,
  isdefault int not null,
  added_by varchar(30) null
)
go

create table form_data_version (
  version_id varchar(30) not null primary key,
  master_id varchar(30) not null,
  form_data_id varchar(30) not null,
  model_xml ntext null,
  version_no int null,
  created_date datetime null
)
go

create table form_master (
  form_id varchar(30) not null primary key,
  form_name nvarchar(200) not null,
  display_name nvarchar(200) null,
  form_type varchar(10) null,
  locale_id varchar(10) null,
  created_by varchar(30) null,
  form_html ntext null,
  form_script ntext null,
  form_model ntext null
)
go

create table portal_collection_user (
  collection_id varchar(30) not null,
  user_kid varchar(30) not null,
  tenant_id varchar(30) null,
  createdby varchar(30) null,
  createddate datetime null
)
go

-- the rights on a DMS object (a box): Ext_perm the DMSSecurity bits, given to those of kb_dmssecurity_list (entity_type
-- 'u' a user, 'C' a collection)
create table kb_dmssecurity (
  security_id varchar(30) not null primary key,
  object_id varchar(30) not null,
  object_type varchar(10) null,
  Primary_perm int null,
  Ext_perm int not null,
  no_of_col int null,
  tenant_id varchar(30) not null
)
go

create table kb_dmssecurity_list (
  security_id varchar(30) not null,
  entity_type varchar(2) not null,
  entity_id varchar(30) not null
)
go

create table kb_searchqueue (
  queue_id varchar(30) not null primary key,
  user_kid varchar(30) not null,
  object_id varchar(30) not null,
  object_type varchar(10) not null,
  module_id varchar(10) null,
  status int not null,
  tenant_id varchar(30) null,
  added_date datetime not null
)
go

-- the collection attributes of a version's form, for the search (insert_kb_attr_coll)
create table kb_attr_coll (
  versionid varchar(30) not null,
  form_version_id varchar(30) not null,
  attribute_id varchar(30) not null
)
go

create procedure insert_kb_attr_coll
  @versionid varchar(30), @formversionid varchar(30)
as
begin
  delete from kb_attr_coll where versionid = @versionid;
  insert into kb_attr_coll (versionid, form_version_id, attribute_id)
  select @versionid, form_version_id, collection_attribute_id from form_parameter where form_version_id = @formversionid and iscollection = 1 and collection_attribute_id is not null;
end
go

-- J6 create a tenant, J11 my applications, J12 developer console
create table tenant_master (
  tenant_id varchar(30) not null primary key,
  tenant_name nvarchar(200) not null,
  tenant_isactivated int not null,
  tenant_type int not null
)
go

create table portal_group (
  group_id varchar(30) not null primary key,
  group_name nvarchar(200) not null,
  group_type varchar(10) null,
  parent_id varchar(30) null,
  tenant_id varchar(30) not null,
  created_by varchar(30) null
)
go

create table portal_groupuser (
  group_id varchar(30) not null,
  user_kid varchar(30) not null
)
go

-- rights on the objects of a box: entity_type u (user) or g (group); inherit 1 when they come from the parent
create table kb_rights (
  object_id varchar(30) not null,
  object_type varchar(10) not null,
  box_id varchar(30) not null,
  entity_id varchar(30) not null,
  entity_type varchar(1) not null,
  security int not null,
  deny int not null,
  inherit int not null,
  tenant_id varchar(30) not null
)
go

create table appl_treesearchitems (
  treeid varchar(30) not null,
  objectid varchar(30) not null,
  objecttype varchar(10) not null,
  tenant_id varchar(30) not null
)
go

-- the application versions shared with a tenant
create table appl_tenant_map (
  appl_versionid varchar(30) not null,
  tenant_id varchar(30) not null,
  tenantdbid varchar(30) null
)
go

create table appl_security_list (
  Security_id varchar(30) not null,
  Entity_id varchar(30) not null
)
go

create table form_uniquenumber (
  snno int not null,
  form_name varchar(100) not null,
  tenant_id varchar(30) not null
)
go

create table portal_tabs (
  tab_id varchar(30) not null primary key,
  tab_name nvarchar(200) not null,
  appl_versionid varchar(30) not null
)
go

create table artwork_settings (
  userkid varchar(30) not null,
  brand_tag varchar(100) null,
  skuname_tag varchar(100) null,
  theme nvarchar(100) null
)
go

create table portal_msg_actions (
  internal_id int not null primary key,
  action_desc nvarchar(100) not null
)
go

create table msg_event_history (
  action_id int not null,
  event_date datetime not null,
  object_id varchar(30) null,
  object_type varchar(10) null,
  event_xml ntext null,
  performed_by varchar(30) not null
)
go

create table appl_relation (
  relation_id varchar(30) not null primary key,
  relation_name nvarchar(200) not null
)
go

create table portal_role_master (
  role_id varchar(30) not null primary key,
  role_name nvarchar(200) not null,
  role_full_name varchar(10) null
)
go

create table portal_department (
  department_id varchar(30) not null primary key,
  department_name nvarchar(200) not null
)
go

create table portal_pages (
  page_id varchar(30) not null primary key,
  page_name nvarchar(200) not null
)
go

create table portal_stylesheet (
  stylesheet_id varchar(30) not null primary key,
  stylesheet_name nvarchar(200) not null
)
go

-- J18/J34 registered viewers, J19/J20 shared links, J20/J18 what a frame shows (renditions) and the system folders of
-- versions, J21 file types.
-- a shared link: link_url is the page that resolve.aspx hands the link on to; it expires artwork_usersetting.link_valid
-- days after createddate
create table artwork_sharelink (
  parent_link_id varchar(30) not null,
  link_id varchar(30) not null primary key,
  link_userid varchar(30) not null,
  link_createdby nvarchar(200) null,
  object_id varchar(30) not null,
  link_url nvarchar(1000) not null,
  createddate datetime not null default getdate()
)
go

-- the registered viewers (isenabled 1 offers them) and the document ids each takes: an extension (document_type 2014)
-- or a document group (2015)
create table kb_file_viewer (
  viewer_id varchar(30) not null primary key,
  viewer_name nvarchar(200) not null,
  viewer_url nvarchar(1000) not null,
  isenabled int not null
)
go

create table kb_viewer_extensionlist (
  viewer_id varchar(30) not null,
  document_id varchar(30) not null,
  document_name nvarchar(200) not null,
  document_type varchar(10) not null
)
go

-- a group of extensions (kb_contentmap.doc_groupid); group_name is a text key of the DMS pages
create table kb_documentgroup (
  doc_groupid varchar(30) not null primary key,
  group_name nvarchar(200) not null
)
go

-- renditions of a document id (extension 2014 or document group 2015) everywhere (renditiontype 35), in a repository
-- (36) or in a box (37); per event (3 view, 22 download, 35 share) outputcontent 2 shows the rendition's output, the
-- file of the version's system folder named after the rendition
create table kb_rendition (
  rendition_id varchar(30) not null primary key,
  rendition_name nvarchar(200) not null,
  document_id varchar(30) not null,
  document_type varchar(10) not null,
  convertor_id varchar(30) null,
  useraccesstype varchar(10) null,
  viewer_id varchar(30) null,
  repository_id varchar(30) null,
  box_id varchar(30) null,
  rendition_type int not null,
  tenant_id varchar(30) null
)
go

create table kb_rendition_config (
  rendition_id varchar(30) not null,
  event_id varchar(10) not null,
  inputcontent int not null,
  outputcontent int not null
)
go

-- the system folders of a version, each with one file (storage_file, relative to the box's storage path)
create table kb_sysfolder (
  sysfolderid varchar(30) not null primary key,
  versionid varchar(30) not null,
  folder_name nvarchar(200) not null,
  filename nvarchar(400) not null,
  contenttype nvarchar(200) null,
  contentlength int not null,
  storage_file nvarchar(1000) not null
)
go

-- the file types of artwork files (the form field smtag_file_type names one)
create table f_artwork_filetype_v1 (
  form_data_id varchar(30) not null primary key,
  filetype nvarchar(100) not null,
  key_name nvarchar(100) not null,
  filetype_id int not null
)
go

-- J36, J37, J38 collections: the types of collection attributes and lists, the lists an aggregate collection holds
create table portal_collection_type (
  collectiontypeid int not null primary key,
  collectiontypename nvarchar(200) not null
)
go

create table portal_collection_list_aggregate (
  parentcollectionid varchar(30) not null,
  childcollectionid varchar(30) not null
)
go

-- J41, J42: the fields of a form whose values are collections of an attribute (a master-data form's new record adds
-- its value as a collection; the search facets them); the collections a box's search is secured by
create table metadata_collections (
  formversionid varchar(30) not null,
  fieldname varchar(100) not null,
  attribute_id varchar(30) null,
  classificationid varchar(30) null
)
go

-- J40 the searches of an application's version (appl_link_data 2104) over the boxes of a repository
create table portal_sys_search_master (
  search_id varchar(30) not null primary key,
  search_name nvarchar(200) null,
  objectid varchar(30) not null
)
go

create table kb_firewall (
  boxid varchar(30) not null,
  collectionid varchar(30) not null,
  security_rights int null
)
go

-- J42 the data table of the master-data form "brandmaster" (form version FRV…1001)
create table f_brandmaster_v1 (
  form_data_id varchar(30) not null primary key,
  brand nvarchar(200) null,
  owner nvarchar(200) null
)
go

-- J28 content types, J29 display fields, J30 browse settings, J31 convertors, J32 profiles, J33 renditions,
-- J35 asset-processor extensions
create table kb_appl_contenttype (
  application_id varchar(30) not null,
  content_typeid varchar(30) not null,
  added_by varchar(30) null,
  added_date datetime null,
  tenant_id varchar(30) null
)
go

-- the views a form is shown with (load_status 1: always loaded)
create table form_view (
  form_id varchar(30) not null,
  appl_version_id varchar(30) not null,
  view_id varchar(30) not null,
  load_status int not null
)
go

create table portal_sys_controltypes (
  controltypeid varchar(30) not null primary key,
  controltypename nvarchar(100) not null,
  description nvarchar(400) null,
  active_status varchar(1) not null,
  displayname nvarchar(100) null
)
go

-- the terms fields are classified by; facet_name is the field the search facets on
create table portal_classification (
  classification_id varchar(30) not null primary key,
  classification_name nvarchar(200) not null,
  facet_name nvarchar(200) null
)
go

-- the texts of an object's tags in each language (the field names of a form version)
create table portal_globaltagbytag (
  object_id varchar(30) not null,
  object_type varchar(10) not null,
  tag_name nvarchar(200) not null,
  language varchar(20) not null,
  tag_value nvarchar(1000) null
)
go

-- the texts of the pages of an object type (object_id '' for all its objects)
create table portal_pageconfig (
  object_id varchar(30) not null,
  object_type varchar(10) not null,
  text_key varchar(100) not null,
  text_value nvarchar(400) not null
)
go

create table artwork_displayfields (
  userkid varchar(30) not null,
  assettypeid varchar(30) not null,
  metadataid varchar(100) not null,
  position varchar(10) not null,
  tenantid varchar(30) not null,
  displaytype int not null,
  applicationid varchar(30) not null
)
go

create table kb_browse_setting (
  browseid varchar(30) not null primary key,
  browsename nvarchar(200) not null,
  tenantid varchar(30) not null,
  collectionid varchar(30) null,
  created_date datetime null,
  created_by varchar(30) null,
  applicationid varchar(30) not null,
  active int not null,
  parent_versionid varchar(30) null,
  isdefault int not null
)
go

create table kb_browse_fields (
  browseid varchar(30) not null,
  metadatafield_id varchar(100) not null,
  position int not null
)
go

create table portal_eventprocessor (
  processor_id varchar(30) not null primary key,
  processor_name nvarchar(200) not null
)
go

-- the document types (a document group, type 2015, or an extension, type 2014) a processor takes
create table kb_assetprocessor_inputlist (
  processor_id varchar(30) not null,
  document_id varchar(30) not null,
  document_name nvarchar(200) null,
  document_type varchar(10) not null
)
go

-- the events an object type (2001 DMS) of a module can be subscribed to; lang_key names the event in global_lang
create table portal_msg_subscribeevents (
  module_id varchar(10) not null,
  object_type varchar(10) not null,
  event_name nvarchar(100) not null,
  lang_key varchar(100) not null,
  event_id varchar(10) not null
)
go

create table kb_thumbnails (
  thumb_id varchar(30) not null primary key,
  thumb_text nvarchar(100) not null
)
go

create table kb_profilemaster (
  profile_id varchar(30) not null primary key,
  profile_name nvarchar(200) not null,
  assetprocessorid varchar(30) not null,
  settings ntext null,
  isenable int not null,
  tenant_id varchar(30) null
)
go

-- a conversion job: on event_id, files of document_id go through processor_id with profile_id; convertor_type 35
-- global, 36 a repository's, 37 a box's
create table kb_convertor (
  convertor_id varchar(30) not null primary key,
  convertor_name nvarchar(200) not null,
  document_id varchar(30) null,
  document_type varchar(10) null,
  processor_id varchar(30) null,
  profile_id varchar(30) null,
  assettype_id varchar(30) null,
  event_id varchar(10) null,
  convertor_type int not null,
  repository_id varchar(30) null,
  box_id varchar(30) null,
  tenant_id varchar(30) null
)
go

-- the lowest access (1 read … 4 full control) that may view (readcontent) and download (allowdown) a rendition
create table kb_rights_config (
  readcontent int not null,
  allowdown int not null
)
go

-- J43-J47 workflow engine: a definition's transitions, participants (type 1 the initiator, 5 a user), forms and
-- the elements an activity may not change; a request's transition instances, its form records, the files its
-- steps recorded; e-signature attempts; delegations (Fendetec.Workflow.designate); the forms of the seeded
-- definitions
create table wf_definition_transition (
  process_id varchar(30) not null,
  transition_id varchar(30) not null,
  from_activity_id varchar(30) not null,
  to_activity_id varchar(30) not null,
  transition_name nvarchar(200) not null,
  display_name nvarchar(200) not null,
  confirm_message nvarchar(400) null,
  transit_url nvarchar(400) null
)
go

create table wf_definition_participant (
  process_id varchar(30) not null,
  activity_id varchar(30) not null,
  participant_id varchar(30) not null,
  participant_name varchar(30) null,
  participant_type int not null
)
go

create table wf_definition_form (
  process_id varchar(30) not null,
  activity_id varchar(30) not null,
  form_version_id varchar(30) not null,
  form_name nvarchar(200) not null
)
go

create table wf_definition_readonly (
  process_id varchar(30) not null,
  activity_id varchar(30) not null,
  form_name nvarchar(200) not null,
  element_id varchar(100) not null
)
go

create table wf_transition (
  transition_instance_id varchar(30) not null primary key,
  instance_id varchar(30) not null,
  from_workitem_id varchar(30) not null,
  to_workitem_id varchar(30) not null,
  transition_id varchar(30) null,
  transition_name nvarchar(200) null,
  display_name nvarchar(200) null,
  confirm_message nvarchar(400) null,
  transit_url nvarchar(400) null,
  loopback int not null default 0
)
go

create table wf_formdatalink (
  item_id varchar(30) not null,
  form_version_id varchar(30) not null,
  master_id varchar(30) not null
)
go

create table wf_file_history (
  package_id varchar(30) not null,
  workitemid varchar(30) null,
  addedby varchar(30) not null,
  addeddate datetime not null,
  fileid varchar(30) not null,
  fileversionid varchar(30) not null,
  iteration int null,
  fileaction varchar(20) null,
  filetype nvarchar(200) null
)
go

create table artwork_elogin_attempts (
  user_id_fendetec nvarchar(200) not null,
  user_kid varchar(30) not null,
  issuccess int not null,
  comment nvarchar(max) null,
  attempt_date datetime not null,
  definition_id varchar(30) null,
  package_id varchar(30) null,
  workitem_id varchar(30) null,
  participant_id varchar(30) null,
  reason nvarchar(max) null
)
go

create table wf_user_schedule (
  schedule_id varchar(30) not null primary key,
  user_kid varchar(30) not null,
  from_date datetime null,
  to_date datetime null,
  item_id varchar(30) null,
  isactivate int not null,
  created_by varchar(30) null,
  created_date datetime null
)
go

create table wf_user_schedule_allot (
  schedule_id varchar(30) not null,
  alloted_userid varchar(30) not null
)
go

create table f_artworkrequest_v1 (
  form_data_id varchar(30) not null primary key,
  title nvarchar(400) null,
  brand nvarchar(200) null
)
go

create table f_artworkrequest_v1_documents (
  form_data_id varchar(30) not null,
  file_id varchar(30) null
)
go

create table f_changerequest_v1 (
  form_data_id varchar(30) not null primary key,
  summary nvarchar(400) null,
  reason nvarchar(1000) null
)
go

-- J24, J25 the viewer's annotations of a version (viewerAnnotations.aspx.cs): the annotation JSON and who added it
create table artwork_annotations (
  id int identity(1,1) primary key,
  object_guid varchar(100) not null,
  object_json nvarchar(max) null,
  addedby varchar(30) not null,
  addeddate datetime null,
  modifieddate datetime null,
  status varchar(10) null,
  file_versionid varchar(30) not null,
  object_type varchar(50) null,
  page varchar(20) null,
  workitem_id varchar(30) null,
  participantinstance_id varchar(30) null
)
go

-- J26 the image compares of two versions (ICPython.aspx.cs; its insert names no columns, so their order counts)
create table artwork_autodiff (
  srcfvid varchar(30) not null,
  trgfvid varchar(30) not null,
  adevifvid varchar(30) null,
  aSrcfvid varchar(30) null,
  aTrgfvid varchar(30) null,
  reportid varchar(30) null,
  deviJson nvarchar(max) null,
  pagecount int null,
  pageMap varchar(400) null,
  isCusPaging varchar(10) null,
  isManuval varchar(10) null,
  created_date datetime null,
  created_by varchar(30) null
)
go

-- J52, J53 checklists: an item's security (the collections of each row, comma-separated, of which the user must be
-- in one), the groups with their items and the definitions they apply to; wf_checklist_security answers a row when
-- the request's form record (of the form version) holds the master-data collection as the value of its attribute's
-- element
create table checklist_collection (
  checklistid varchar(30) not null,
  collectionitems nvarchar(max) not null
)
go

create table checklist_grouplist (
  groupid varchar(30) not null primary key,
  name nvarchar(400) not null,
  status bit null,
  addedby varchar(30) null,
  addeddate datetime null,
  tenant_id varchar(30) null
)
go

create table artwork_group_checklistitems (
  checklist_group_id varchar(30) not null,
  checklist_id varchar(30) not null
)
go

create table artwork_group_relateditems (
  relateditem_id varchar(30) not null,
  checklist_group_id varchar(30) not null
)
go

create procedure wf_checklist_security
  @packageid varchar(30), @formversionid varchar(30), @collectionid varchar(30), @attributeid varchar(30), @fileid varchar(30)
as
begin
  select wf_formdatalink.master_id from wf_formdatalink
  inner join form_data_master on form_data_master.master_id = wf_formdatalink.master_id
  inner join portal_collection_list on portal_collection_list.collection_id = @collectionid and portal_collection_list.attribute_id = @attributeid
  inner join portal_collection_attribute_master on portal_collection_attribute_master.attribute_id = @attributeid
  where wf_formdatalink.item_id = @packageid and wf_formdatalink.form_version_id = @formversionid
  and form_data_master.model_xml like '%<' + portal_collection_attribute_master.attributename + '>' + portal_collection_list.collectionname + '</' + portal_collection_attribute_master.attributename + '>%';
end
go

-- J48-J51 workflow actions: associations of a definition with another definition or activity and their parameter
-- mapping (over the definitions' processes and parameters), move settings, the tags of a definition's name, the
-- transition a request last took (for pull back)
create table wf_definition_process (
  process_id varchar(30) not null,
  definition_id varchar(30) not null,
  access_type int not null
)
go

create table wf_definition_parameter (
  process_id varchar(30) not null,
  parameter_id varchar(100) not null,
  parameter_type int not null,
  ismultiple int not null default 0
)
go

create table wf_def_associations (
  association_id varchar(30) not null primary key,
  definition_id varchar(30) not null,
  association_name nvarchar(200) not null,
  confirm_msg nvarchar(400) null,
  asoc_definitionid varchar(30) null,
  param_mapping int null,
  activity_id varchar(30) null
)
go

create table wf_def_assoc_param (
  association_id varchar(30) not null,
  parameter_id varchar(100) not null,
  assoc_param varchar(100) not null
)
go

create table wf_move_config (
  move_id varchar(30) not null primary key,
  appl_id varchar(30) not null,
  process_id varchar(30) not null,
  active int not null,
  tenantid varchar(30) not null
)
go

create table wf_move_items (
  move_id varchar(30) not null,
  activity_id varchar(30) not null
)
go

create table portal_tags (
  object_id varchar(30) not null,
  tag_name varchar(100) not null,
  lang_1033 nvarchar(400) null
)
go

create table wf_currenttransition (
  instance_id varchar(30) not null,
  from_workitemid varchar(30) not null,
  to_workitemid varchar(30) not null
)
go
