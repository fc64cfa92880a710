-- The product's tables, in plain T-SQL: only the tables and columns that the code reads or writes.

create table portal_tenant (
  tenant_id varchar(30) not null primary key,
  tenant_name nvarchar(200) not null,
  company_id varchar(30) not null,
  locale varchar(20) null,
  locale_id varchar(10) null,
  licensed_users int not null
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
  user_kid varchar(30) not null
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
  link_valid int not null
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

alter table portal_user add timezone int null

-- J15 reports
create table appl_master (
  appl_id varchar(30) not null primary key,
  appl_name nvarchar(200) not null,
  tenant_id varchar(30) not null
)
go

create table appl_version (
  version_id varchar(30) not null primary key,
  appl_id varchar(30) not null
)
go

create table appl_primary_repository (
  appl_version_id varchar(30) not null,
  repository_id varchar(30) not null,
  box_id varchar(30) not null,
  folder_id varchar(30) not null,
  tenant_id varchar(30) not null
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
  item_id varchar(30) not null
)
go

create table form_version (
  version_id varchar(30) not null primary key,
  table_name varchar(100) not null
)
go

create table form_parameter (
  form_version_id varchar(30) not null,
  element_id varchar(100) not null,
  column_name varchar(200) not null,
  isattribute int not null,
  iscollection int not null,
  collection_attribute_id varchar(30) null,
  parent varchar(100) null
)
go

create table form_data_master (
  master_id varchar(30) not null primary key,
  form_data_id varchar(30) not null
)
go

-- the data table of form version FRV0000000000000000000000000001 and the table of its repeated field "market"
create table f_v5appform_v1 (
  form_data_id varchar(30) not null primary key,
  assetversionname nvarchar(200) null,
  brand nvarchar(200) null
)
go

create table f_v5appform_v1_market (
  form_data_id varchar(30) not null,
  market varchar(30) null
)
go

create table portal_collection_attribute_master (
  attribute_id varchar(30) not null primary key,
  displayname nvarchar(200) not null
)
go

create table portal_collection_list (
  collection_id varchar(30) not null primary key,
  collectionname nvarchar(200) not null,
  attribute_id varchar(30) not null
)
go

create table asset_master (
  assetid varchar(30) not null primary key,
  issystem int not null
)
go

create table asset_version (
  assetid varchar(30) not null,
  assetname nvarchar(200) not null
)
go

create table kb_repository (
  repository_id varchar(30) not null primary key
)
go

create table kb_box (
  box_id varchar(30) not null primary key,
  tenant_id varchar(30) not null
)
go

create table kb_folder (
  folderid varchar(30) not null primary key,
  box_id varchar(30) not null
)
go

create table kb_file (
  fileid varchar(30) not null primary key,
  folderid varchar(30) not null,
  binflag int not null default 0,
  added_date datetime not null
)
go

create table kb_contentdatalink (
  item_id varchar(30) not null,
  item_type varchar(10) not null,
  repository_id varchar(30) not null,
  master_id varchar(30) not null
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
  definition_name nvarchar(200) not null
)
go

create table wf_definition_activity (
  process_id varchar(30) not null,
  activity_id varchar(30) not null,
  activity_name nvarchar(200) not null,
  activity_type int not null
)
go

create table wf_package (
  package_id varchar(30) not null primary key,
  definition_id varchar(30) not null,
  tenant_id varchar(30) not null,
  package_status int not null,
  package_createddate datetime not null,
  package_completeddate datetime null
)
go

create table wf_instance (
  instance_id varchar(30) not null primary key,
  package_id varchar(30) not null
)
go

create table wf_workitem (
  instance_id varchar(30) not null,
  activity_id varchar(30) not null,
  activity_name nvarchar(200) not null,
  workitem_type int not null,
  workitem_status int not null,
  instance_no int not null
)
go

create table wf_workitem_history (
  workitem_history_id varchar(30) not null primary key,
  instance_id varchar(30) not null,
  activity_id varchar(30) not null,
  activity_name nvarchar(200) not null,
  workitem_type int not null,
  workitem_asd datetime null,
  workitem_aed datetime null
)
go

create table wf_participant_history (
  workitem_history_id varchar(30) not null,
  participant_name varchar(30) not null,
  participant_type int not null,
  participant_aed datetime null
)
go

create table artwork_checklistitems (
  checklistid varchar(30) not null primary key,
  name nvarchar(400) not null
)
go

create table artwork_checklist (
  package_id varchar(30) not null,
  checklist_itemid varchar(30) not null,
  action_status int not null
)
go
