-- What a fresh install needs: a company's tenant, its first users, the mail templates and lookup rows
-- that the code names by id. Sign-in: admin / Admin@123 (the tenant's primary user), jsmith / User@1234
-- (a plain user), newuser / Welcome@123 (a plain user who has not set a password yet).

insert into portal_tenant (tenant_id, tenant_name, company_id, locale, locale_id, licensed_users) values ('T0001', 'Fendetec demo', '0001', 'en-US', '1033', 50)
go
insert into tenant_db (tenant_id, tenantdbid) values ('T0001', '1')
go
insert into portal_languages (locale_id, language_name, culture) values ('1033', 'English', 'en-US')
go
insert into portal_passwordpolicy (tenant_id, password_expirein, password_history, password_length, password_alphanumeric, password_uppercase, password_special, password_incorrect, pwd_reset_attempt) values ('T0001', 30, 3, 6, '1', '1', '1', 3, 3)
go

insert into portal_user (user_kid, user_id_fendetec, user_id_nt, user_lastname, user_mailid, tenant_id, kusertype, user_isactivated, user_locked, user_password, password_setdate, language_id, locale_id, user_culture, stylesheet)
values ('U0001', 'admin', 'admin', 'Administrator', 'admin@fendetec.test', 'T0001', 1, 1, 0, 'pbkdf2$10000$fVThNMDF1Mo/b4WmFvi32Q==$YcHjPT1kVaVqIUmPbtDXNOBmyAPl0WcGInTX+HyUsog=', getdate(), '1033', '1033', 'en-US', 'default')
go
insert into portal_user (user_kid, user_id_fendetec, user_id_nt, user_lastname, user_mailid, tenant_id, kusertype, user_isactivated, user_locked, user_password, password_setdate, language_id, locale_id, user_culture, stylesheet)
values ('U0002', 'jsmith', 'jsmith', 'John Smith', 'jsmith@fendetec.test', 'T0001', 4, 1, 0, 'pbkdf2$10000$Ma8UEsGvYVtxHjvenx4xYg==$mHGmlvc/1RyN+6Hy4HNnSoZPAnAOJTuDYCP58Rbtwfw=', getdate(), '1033', '1033', 'en-US', 'default')
go
insert into portal_user (user_kid, user_id_fendetec, user_id_nt, user_lastname, user_mailid, tenant_id, kusertype, user_isactivated, user_locked, user_password, password_setdate, language_id, locale_id, user_culture, stylesheet)
values ('U0003', 'newuser', 'newuser', 'New User', 'newuser@fendetec.test', 'T0001', 4, 1, 0, 'pbkdf2$10000$h/o6iv7IBPQ2CoV1fGPdiQ==$VlLBCQfoHIUY3RP2D6kqciXGZanXivDOhB/RGULaf0o=', getdate(), '1033', '1033', 'en-US', 'default')
go
insert into portal_passwordhistory (user_kid, user_password, created_date) values ('U0002', 'pbkdf2$10000$c1wveFNcUbu8PyEU6RDzfA==$GedNseYopqLZeSNvAqL6y6y5RgNgm7zvjxUqP8fmpqI=', dateadd(dd, -40, getdate()))
go
insert into portal_passwordhistory (user_kid, user_password, created_date) values ('U0002', 'pbkdf2$10000$Ma8UEsGvYVtxHjvenx4xYg==$mHGmlvc/1RyN+6Hy4HNnSoZPAnAOJTuDYCP58Rbtwfw=', getdate())
go
insert into artwork_usersetting (userkid, link_valid) values ('U0001', 3)
go
insert into artwork_usersetting (userkid, link_valid) values ('U0002', 3)
go
insert into artwork_usersetting (userkid, link_valid) values ('U0003', 3)
go

insert into portal_msg_email_template (template_id, template_name, message_body) values ('0011USERLOCKEDTEMPLATE00000001', 'User locked', '<html><body><p>{DEAR_USER},</p>{CONTENT}<p>{FREE_TOCONTACT} support@fendetec.test {FURTHER_HELP}</p><p>{HELPLINK}</p></body></html>')
go
insert into portal_msg_email_template (template_id, template_name, message_body) values ('0011RESETPWDDONETEMPLATE000001', 'Password reset', '<html><body><p>{DEAR_USER}</p>{CONTENT}<p>{FREE_TOCONTACT} support@fendetec.test {FURTHER_HELP}</p><p>{HELPLINK}</p></body></html>')
go
insert into portal_msg_email_template (template_id, template_name, message_body) values ('0011RESETPWDLINKTEMPLATE000001', 'Forgot password', '<html><body><p>{DEAR_USER}</p>{CONTENT}<p>{FREE_TOCONTACT} support@fendetec.test {FURTHER_HELP}</p><p>{HELPLINK}</p></body></html>')
go

-- J10 masters: time zones, and the seeded users' own
insert into portal_geo (geo_index, geo_time, geo_display, geo_place) values (1, 0, '(UTC)', 'Coordinated Universal Time')
go
insert into portal_geo (geo_index, geo_time, geo_display, geo_place) values (5, 5.30, '(UTC+05:30)', 'Chennai, Kolkata, Mumbai, New Delhi')
go
update portal_user set timezone=5 where user_kid in ('U0001', 'U0002')
go
update portal_user set timezone=1 where user_kid='U0003'
go

-- J15 reports: application APP…1 (version APV…1) with its primary repository, content type and form; files added in
-- several months (one in the bin and one of a system asset, which the reports leave out); workflow definitions DEF…1
-- and DEF…2; requests of DEF…1 in three months, in progress (1) and completed (2), with their work items, history
-- and reject reasons. Dates are relative to the day the database is made.
insert into appl_master (appl_id, appl_name, tenant_id) values ('APP000000000000000000000000001', 'Artwork', 'T0001')
go
insert into appl_version (version_id, appl_id) values ('APV000000000000000000000000001', 'APP000000000000000000000000001')
go
insert into kb_repository (repository_id) values ('REP000000000000000000000000001')
go
insert into kb_box (box_id, tenant_id) values ('BOX000000000000000000000000001', 'T0001')
go
insert into kb_folder (folderid, box_id) values ('FLD000000000000000000000000001', 'BOX000000000000000000000000001')
go
insert into appl_primary_repository (appl_version_id, repository_id, box_id, folder_id, tenant_id) values ('APV000000000000000000000000001', 'REP000000000000000000000000001', 'BOX000000000000000000000000001', 'FLD000000000000000000000000001', 'T0001')
go
insert into appl_link_data (version_id, object_type, link_data) values ('APV000000000000000000000000001', '9001', 'DEF000000000000000000000000001')
go
insert into appl_link_data (version_id, object_type, link_data) values ('APV000000000000000000000000001', '9001', 'DEF000000000000000000000000002')
go
insert into application_contenttype_map (applicationid, contenttypeid, tenantid) values ('APP000000000000000000000000001', 'CTY000000000000000000000000001', 'T0001')
go
insert into kb_contenttype_items (content_typeid, item_id) values ('CTY000000000000000000000000001', 'FRV000000000000000000000000001')
go
insert into form_version (version_id, table_name) values ('FRV000000000000000000000000001', 'f_v5appform_v1')
go
insert into portal_collection_attribute_master (attribute_id, displayname) values ('ATT000000000000000000000000001', 'Brand')
go
insert into portal_collection_attribute_master (attribute_id, displayname) values ('ATT000000000000000000000000002', 'Market')
go
insert into portal_collection_list (collection_id, collectionname, attribute_id) values ('COL000000000000000000000000001', 'Europe', 'ATT000000000000000000000000002')
go
insert into portal_collection_list (collection_id, collectionname, attribute_id) values ('COL000000000000000000000000002', 'Asia', 'ATT000000000000000000000000002')
go
insert into form_parameter (form_version_id, element_id, column_name, isattribute, iscollection, collection_attribute_id, parent) values ('FRV000000000000000000000000001', 'brand', 'f_v5appform_v1.brand', 1, 1, 'ATT000000000000000000000000001', null)
go
insert into form_parameter (form_version_id, element_id, column_name, isattribute, iscollection, collection_attribute_id, parent) values ('FRV000000000000000000000000001', 'market', 'f_v5appform_v1_market.market', 1, 1, 'ATT000000000000000000000000002', 'markets')
go
insert into asset_master (assetid, issystem) values ('AST000000000000000000000000001', 0)
go
insert into asset_master (assetid, issystem) values ('AST000000000000000000000000002', 1)
go
insert into asset_version (assetid, assetname) values ('AST000000000000000000000000001', 'Label')
go
insert into asset_version (assetid, assetname) values ('AST000000000000000000000000002', 'System template')
go
insert into kb_file (fileid, folderid, binflag, added_date) values ('FIL000000000000000000000000001', 'FLD000000000000000000000000001', 0, dateadd(month, -1, getdate()))
go
insert into kb_file (fileid, folderid, binflag, added_date) values ('FIL000000000000000000000000002', 'FLD000000000000000000000000001', 0, dateadd(month, -1, getdate()))
go
insert into kb_file (fileid, folderid, binflag, added_date) values ('FIL000000000000000000000000003', 'FLD000000000000000000000000001', 0, dateadd(month, -2, getdate()))
go
insert into kb_file (fileid, folderid, binflag, added_date) values ('FIL000000000000000000000000004', 'FLD000000000000000000000000001', 0, dateadd(month, -4, getdate()))
go
insert into kb_file (fileid, folderid, binflag, added_date) values ('FIL000000000000000000000000005', 'FLD000000000000000000000000001', 0, dateadd(month, -4, getdate()))
go
insert into kb_file (fileid, folderid, binflag, added_date) values ('FIL000000000000000000000000006', 'FLD000000000000000000000000001', 1, dateadd(month, -1, getdate()))
go
insert into kb_file (fileid, folderid, binflag, added_date) values ('FIL000000000000000000000000007', 'FLD000000000000000000000000001', 0, dateadd(month, -2, getdate()))
go
insert into kb_contentdatalink (item_id, item_type, repository_id, master_id) select fileid, '2002', 'REP000000000000000000000000001', 'MST' + substring(fileid, 4, 27) from kb_file
go
insert into form_data_master (master_id, form_data_id) select 'MST' + substring(fileid, 4, 27), 'FDT' + substring(fileid, 4, 27) from kb_file
go
insert into f_v5appform_v1 (form_data_id, assetversionname, brand) values ('FDT000000000000000000000000001', 'Label', 'Acme')
go
insert into f_v5appform_v1 (form_data_id, assetversionname, brand) values ('FDT000000000000000000000000002', 'Label', 'Zenith')
go
insert into f_v5appform_v1 (form_data_id, assetversionname, brand) values ('FDT000000000000000000000000003', 'Label', 'Acme')
go
insert into f_v5appform_v1 (form_data_id, assetversionname, brand) values ('FDT000000000000000000000000004', 'Label', 'Acme')
go
insert into f_v5appform_v1 (form_data_id, assetversionname, brand) values ('FDT000000000000000000000000005', 'Label', 'Zenith')
go
insert into f_v5appform_v1 (form_data_id, assetversionname, brand) values ('FDT000000000000000000000000006', 'Label', 'Acme')
go
insert into f_v5appform_v1 (form_data_id, assetversionname, brand) values ('FDT000000000000000000000000007', 'System template', 'Acme')
go
insert into f_v5appform_v1_market (form_data_id, market) select form_data_id, case when brand = 'Zenith' or form_data_id = 'FDT000000000000000000000000001' then 'COL000000000000000000000000001' else 'COL000000000000000000000000002' end from f_v5appform_v1
go
with months (n) as (select -24 union all select n + 1 from months where n < 12)
insert into portal_date (dmonth, sdate, edate)
select datename(month, d) + ' ' + datename(year, d), d, dateadd(second, -1, dateadd(month, 1, d))
from (select dateadd(month, n, dateadd(month, datediff(month, 0, getdate()), 0)) as d from months) as m
go

insert into wf_definition (definition_id, definition_name) values ('DEF000000000000000000000000001', 'Artwork approval')
go
insert into wf_definition (definition_id, definition_name) values ('DEF000000000000000000000000002', 'Change request')
go
insert into wf_definition_activity (process_id, activity_id, activity_name, activity_type) values ('DEF000000000000000000000000001', '1', 'Start', 3)
go
insert into wf_definition_activity (process_id, activity_id, activity_name, activity_type) values ('DEF000000000000000000000000001', 'ACT000000000000000000000000001', 'Design', 3)
go
insert into wf_definition_activity (process_id, activity_id, activity_name, activity_type) values ('DEF000000000000000000000000001', 'ACT000000000000000000000000002', 'Review', 3)
go
insert into wf_package (package_id, definition_id, tenant_id, package_status, package_createddate, package_completeddate) values ('PKG000000000000000000000000001', 'DEF000000000000000000000000001', 'T0001', 1, dateadd(month, -1, getdate()), null)
go
insert into wf_package (package_id, definition_id, tenant_id, package_status, package_createddate, package_completeddate) values ('PKG000000000000000000000000002', 'DEF000000000000000000000000001', 'T0001', 1, dateadd(month, -2, getdate()), null)
go
insert into wf_package (package_id, definition_id, tenant_id, package_status, package_createddate, package_completeddate) values ('PKG000000000000000000000000003', 'DEF000000000000000000000000001', 'T0001', 2, dateadd(month, -3, getdate()), dateadd(day, 4, dateadd(month, -3, getdate())))
go
insert into wf_package (package_id, definition_id, tenant_id, package_status, package_createddate, package_completeddate) values ('PKG000000000000000000000000004', 'DEF000000000000000000000000001', 'T0001', 2, dateadd(month, -2, getdate()), dateadd(day, 10, dateadd(month, -2, getdate())))
go
insert into wf_package (package_id, definition_id, tenant_id, package_status, package_createddate, package_completeddate) values ('PKG000000000000000000000000005', 'DEF000000000000000000000000001', 'T0001', 2, dateadd(month, -1, getdate()), dateadd(day, 2, dateadd(month, -1, getdate())))
go
insert into wf_package (package_id, definition_id, tenant_id, package_status, package_createddate, package_completeddate) values ('PKG000000000000000000000000006', 'DEF000000000000000000000000001', 'T0001', 2, dateadd(month, -1, getdate()), dateadd(day, 10, dateadd(month, -1, getdate())))
go
insert into wf_package (package_id, definition_id, tenant_id, package_status, package_createddate, package_completeddate) values ('PKG000000000000000000000000007', 'DEF000000000000000000000000002', 'T0001', 1, dateadd(month, -1, getdate()), null)
go
insert into wf_instance (instance_id, package_id) select 'INS' + substring(package_id, 4, 27), package_id from wf_package
go
-- work items (type 3): one a step and iteration; status 1 is waiting, 2 done
insert into wf_workitem (instance_id, activity_id, activity_name, workitem_type, workitem_status, instance_no) select instance_id, 'ACT000000000000000000000000001', 'Design', 3, case when package_id = 'PKG000000000000000000000000001' then 1 else 2 end, 1 from wf_instance where package_id <> 'PKG000000000000000000000000007'
go
insert into wf_workitem (instance_id, activity_id, activity_name, workitem_type, workitem_status, instance_no) select instance_id, 'ACT000000000000000000000000002', 'Review', 3, case when package_id = 'PKG000000000000000000000000002' then 1 else 2 end, 1 from wf_instance where package_id not in ('PKG000000000000000000000000001', 'PKG000000000000000000000000007')
go
insert into wf_workitem (instance_id, activity_id, activity_name, workitem_type, workitem_status, instance_no) values ('INS000000000000000000000000007', 'ACT000000000000000000000001101', 'Assess', 3, 1, 1)
go
insert into wf_workitem (instance_id, activity_id, activity_name, workitem_type, workitem_status, instance_no) values ('INS000000000000000000000000003', 'ACT000000000000000000000000001', 'Design', 3, 2, 2)
go
insert into wf_workitem (instance_id, activity_id, activity_name, workitem_type, workitem_status, instance_no) values ('INS000000000000000000000000006', 'ACT000000000000000000000000001', 'Design', 3, 2, 2)
go
insert into wf_workitem (instance_id, activity_id, activity_name, workitem_type, workitem_status, instance_no) values ('INS000000000000000000000000006', 'ACT000000000000000000000000001', 'Design', 3, 2, 3)
go
-- history of the completed requests: Design (one day, by jsmith), then Review (two hours, by admin)
insert into wf_workitem_history (workitem_history_id, instance_id, activity_id, activity_name, workitem_type, workitem_asd, workitem_aed) select 'WHD' + substring(package_id, 4, 27), 'INS' + substring(package_id, 4, 27), 'ACT000000000000000000000000001', 'Design', 3, package_createddate, dateadd(day, 1, package_createddate) from wf_package where package_status = 2
go
insert into wf_workitem_history (workitem_history_id, instance_id, activity_id, activity_name, workitem_type, workitem_asd, workitem_aed) select 'WHR' + substring(package_id, 4, 27), 'INS' + substring(package_id, 4, 27), 'ACT000000000000000000000000002', 'Review', 3, dateadd(day, 1, package_createddate), dateadd(hour, 26, package_createddate) from wf_package where package_status = 2
go
insert into wf_participant_history (workitem_history_id, participant_name, participant_type, participant_aed) select workitem_history_id, case when activity_name = 'Design' then 'U0002' else 'U0001' end, 5, workitem_aed from wf_workitem_history
go
insert into artwork_checklistitems (checklistid, name) values ('CHK000000000000000000000000001', 'Wrong colour')
go
insert into artwork_checklistitems (checklistid, name) values ('CHK000000000000000000000000002', 'Missing barcode')
go
insert into artwork_checklistitems (checklistid, name) values ('CHK000000000000000000000000003', 'Typo')
go
insert into artwork_checklist (package_id, checklist_itemid, action_status) values ('PKG000000000000000000000000003', 'CHK000000000000000000000000001', 1)
go
insert into artwork_checklist (package_id, checklist_itemid, action_status) values ('PKG000000000000000000000000006', 'CHK000000000000000000000000001', 1)
go
insert into artwork_checklist (package_id, checklist_itemid, action_status) values ('PKG000000000000000000000000006', 'CHK000000000000000000000000002', 1)
go
insert into artwork_checklist (package_id, checklist_itemid, action_status) values ('PKG000000000000000000000000003', 'CHK000000000000000000000000003', 0)
go

-- J13 tree and views, J14 dashboard: a second application; the workflow module tree (9) of APP…1 with the
-- view "My tasks" at its root and "All requests" in the folder "Requests"; the users' rights on them and on the
-- definitions; who works on each work item; comments on two requests.
insert into appl_master (appl_id, appl_name, disp_name, version_no, tenant_id) values ('APP000000000000000000000000002', 'Labels', 'Labels', 1, 'T0001')
go
update wf_workitem set workitem_id = 'WKI' + substring(instance_id, 18, 13) + right(activity_id, 1) + cast(instance_no as varchar(2))
go
insert into wf_participant (workitem_id, participant_name) select workitem_id, case when workitem_status = 1 or activity_name = 'Design' then 'U0002' else 'U0001' end from wf_workitem
go
insert into appl_module_tree (treeid, module_id, applicationid) values ('TRE000000000000000000000000001', 9, 'APP000000000000000000000000001')
go
insert into appl_tree_label (labelid, tree_id, parent_labelid, text, lid, level) values ('LBL000000000000000000000000001', 'TRE000000000000000000000000001', '', 'Workflow', 1, 1)
go
insert into appl_tree_label (labelid, tree_id, parent_labelid, text, lid, level) values ('LBL000000000000000000000000002', 'TRE000000000000000000000000001', 'LBL000000000000000000000000001', 'Requests', 1, 2)
go
insert into appl_treeitems (treeid, labelid, objectid, objecttype, order_id) values ('TRE000000000000000000000000001', 'LBL000000000000000000000000001', 'VIW000000000000000000000000001', '2101', 1)
go
insert into appl_treeitems (treeid, labelid, objectid, objecttype, order_id) values ('TRE000000000000000000000000001', 'LBL000000000000000000000000002', 'VIW000000000000000000000000002', '2101', 1)
go
insert into portal_sys_views (view_id, view_name, display_name, object_type, item_id, view_type, tenant_id, view_url, sqltype, access_type, rs_xml) values ('VIW000000000000000000000000001', 'mytasks', 'My tasks', '9', 'DEF000000000000000000000000001', '1', 'T0001', '/fendetec/workflow/default.aspx', 1, 0,
'<model><datasetname>My tasks</datasetname><Query><CommandText>select wf_package.package_id, wf_definition.definition_name, wf_workitem.activity_name, wf_package.package_createddate, wf_workitem.workitem_id from wf_workitem inner join wf_participant on wf_participant.workitem_id = wf_workitem.workitem_id and wf_participant.participant_name = @userkid and wf_participant.participant_status = 1 inner join wf_instance on wf_instance.instance_id = wf_workitem.instance_id inner join wf_package on wf_package.package_id = wf_instance.package_id inner join wf_definition on wf_definition.definition_id = wf_package.definition_id where wf_workitem.workitem_status = 1</CommandText></Query></model>')
go
insert into portal_sys_views (view_id, view_name, display_name, object_type, item_id, view_type, tenant_id, view_url, sqltype, access_type, rs_xml) values ('VIW000000000000000000000000002', 'allrequests', 'All requests', '9', 'DEF000000000000000000000000001', '1', 'T0001', '/fendetec/workflow/default.aspx', 1, 1,
'<model><datasetname>All requests</datasetname><Query><CommandText>select wf_package.package_id, wf_definition.definition_name, wf_package.package_status, wf_package.package_createddate from wf_package inner join wf_definition on wf_definition.definition_id = wf_package.definition_id where wf_package.tenant_id = @tenantid</CommandText></Query></model>')
go
insert into portal_sys_view_display_parameter (view_id, parameter_id, column_name, display_name, display_type, hidden, width, sort_direction, order_id, showlistparam, showtileparam, orderlist, ordertile) values ('VIW000000000000000000000000001', 'PRM000000000000000000000000001', 'package_id', 'Request', 2, 0, '200', null, 1, '1', '1', 1, 1)
go
insert into portal_sys_view_display_parameter (view_id, parameter_id, column_name, display_name, display_type, hidden, width, sort_direction, order_id) values ('VIW000000000000000000000000001', 'PRM000000000000000000000000002', 'definition_name', 'Workflow', 2, 0, null, null, 2)
go
insert into portal_sys_view_display_parameter (view_id, parameter_id, column_name, display_name, display_type, hidden, width, sort_direction, order_id) values ('VIW000000000000000000000000001', 'PRM000000000000000000000000005', 'activity_name', 'Step', 2, 0, null, null, 3)
go
insert into portal_sys_view_display_parameter (view_id, parameter_id, column_name, display_name, display_type, hidden, width, sort_direction, order_id) values ('VIW000000000000000000000000001', 'PRM000000000000000000000000004', 'package_createddate', 'Created', 4, 0, null, 'desc', 4)
go
insert into portal_sys_view_display_parameter (view_id, parameter_id, column_name, display_name, display_type, hidden, width, sort_direction, order_id) values ('VIW000000000000000000000000002', 'PRM000000000000000000000000001', 'package_id', 'Request', 2, 0, '200', 'asc', 1)
go
insert into portal_sys_view_display_parameter (view_id, parameter_id, column_name, display_name, display_type, hidden, width, sort_direction, order_id) values ('VIW000000000000000000000000002', 'PRM000000000000000000000000002', 'definition_name', 'Workflow', 2, 0, null, null, 2)
go
insert into portal_sys_view_display_parameter (view_id, parameter_id, column_name, display_name, display_type, hidden, width, sort_direction, order_id) values ('VIW000000000000000000000000002', 'PRM000000000000000000000000003', 'package_status', 'Status', 1, 1, null, null, 3)
go
insert into portal_sys_view_display_parameter (view_id, parameter_id, column_name, display_name, display_type, hidden, width, sort_direction, order_id) values ('VIW000000000000000000000000002', 'PRM000000000000000000000000004', 'package_createddate', 'Created', 4, 0, null, null, 4)
go
insert into portal_sys_view_input_parameter (view_id, parameter_id, condition_type, condition_extend, condition_text, cond_exttype, order_id) values ('VIW000000000000000000000000002', 'PRM000000000000000000000000003', 'eq', '', 'Status', 'status', 1)
go
insert into form_parameter (form_version_id, parameter_id, display_type, element_id, column_name, isattribute, iscollection) values ('DEF000000000000000000000000001', 'PRM000000000000000000000000001', 2, 'package_id', 'package_id', 0, 0)
go
insert into form_parameter (form_version_id, parameter_id, display_type, element_id, column_name, isattribute, iscollection) values ('DEF000000000000000000000000001', 'PRM000000000000000000000000002', 2, 'definition_name', 'definition_name', 0, 0)
go
insert into form_parameter (form_version_id, parameter_id, display_type, element_id, column_name, isattribute, iscollection) values ('DEF000000000000000000000000001', 'PRM000000000000000000000000003', 1, 'package_status', 'package_status', 0, 0)
go
insert into form_parameter (form_version_id, parameter_id, display_type, element_id, column_name, isattribute, iscollection) values ('DEF000000000000000000000000001', 'PRM000000000000000000000000004', 4, 'package_createddate', 'package_createddate', 0, 0)
go
insert into form_parameter (form_version_id, parameter_id, display_type, element_id, column_name, isattribute, iscollection) values ('DEF000000000000000000000000001', 'PRM000000000000000000000000005', 2, 'activity_name', 'activity_name', 0, 0)
go
insert into form_parameter (form_version_id, parameter_id, display_type, element_id, column_name, isattribute, iscollection) values ('DEF000000000000000000000000001', 'PRM000000000000000000000001111', 2, 'workitem_id', 'workitem_id', 0, 0)
go
insert into portal_objectsecurity (objectid, user_kid, instance_id) select objectid, user_kid, null from (select 'LBL000000000000000000000000001' as objectid union all select 'LBL000000000000000000000000002' union all select 'VIW000000000000000000000000001' union all select 'VIW000000000000000000000000002') as objects cross join (select 'U0001' as user_kid union all select 'U0002') as users
go
insert into portal_objectsecurity (objectid, user_kid, instance_id) values ('DEF000000000000000000000000001', 'U0002', 'SEC000000000000000000000000001')
go
insert into portal_objectsecurity (objectid, user_kid, instance_id) values ('DEF000000000000000000000000002', 'U0002', 'SEC000000000000000000000000001')
go
insert into appl_security (object_id, Security_id, Primary_perm) values ('DEF000000000000000000000000001', 'SEC000000000000000000000000001', '2')
go
insert into appl_security (object_id, Security_id, Primary_perm) values ('DEF000000000000000000000000002', 'SEC000000000000000000000000001', '3')
go
insert into comments (commentid, discussionid, comments, added_by, added_date, visibility) values ('CMT000000000000000000000000001', 'DSC000000000000000000000000001', 'Please use the new logo', 'U0001', dateadd(day, -3, getdate()), '1')
go
insert into comments (commentid, discussionid, comments, added_by, added_date, visibility) values ('CMT000000000000000000000000002', 'DSC000000000000000000000000002', 'Uploaded the revised label', 'U0002', dateadd(day, -1, getdate()), '1')
go
insert into commentattributes (objectid, relatedobjectid, relatedobjecttype, relatedparentobjectid) values ('CMT000000000000000000000000001', 'PKG000000000000000000000000001', '9', 'PKG000000000000000000000000001')
go
insert into commentattributes (objectid, relatedobjectid, relatedobjecttype, relatedparentobjectid) values ('CMT000000000000000000000000002', 'PKG000000000000000000000000002', '9', 'PKG000000000000000000000000002')
go

-- J16/J17/J27 DMS files: repository REP…1 keeps its files under App_Data\dms of the install folder, the tenant's box
-- BOX…1 in its sub folder; application APP…2 ("Labels", version APV…2) gets folder FLD…2 of that box as its primary
-- folder; both applications' folders take content type CTY…1, the form "v5appform" (FRV…1); APP…2 has the asset types
-- "Carton" (AST…3: brand, description) and "Leaflet" (AST…4: brand, markets); the extensions the DMS stores; the
-- collection "Design team" (jsmith; attribute team) may view, upload, update, share and download in the box, other users may not.
update kb_repository set repository_name = 'Fendetec', storage_path = 'App_Data\dms', storage_type = 1 where repository_id = 'REP000000000000000000000000001'
go
update kb_box set repository_id = 'REP000000000000000000000000001', box_name = 'Fendetec demo', storage_path = 'App_Data\dms\Fendetec demo', storage_type = 1, root_folderid = 'FLD000000000000000000000000010' where box_id = 'BOX000000000000000000000000001'
go
insert into kb_folder (folderid, box_id, repository_id, folder_name, parent_folderid, vpath) values ('FLD000000000000000000000000010', 'BOX000000000000000000000000001', 'REP000000000000000000000000001', 'root', '', '/root')
go
update kb_folder set repository_id = 'REP000000000000000000000000001', folder_name = 'Artwork', parent_folderid = 'FLD000000000000000000000000010', vpath = '/root/Artwork' where folderid = 'FLD000000000000000000000000001'
go
insert into kb_folder (folderid, box_id, repository_id, folder_name, parent_folderid, vpath) values ('FLD000000000000000000000000002', 'BOX000000000000000000000000001', 'REP000000000000000000000000001', 'Labels', 'FLD000000000000000000000000010', '/root/Labels')
go
insert into appl_version (version_id, appl_id) values ('APV000000000000000000000000002', 'APP000000000000000000000000002')
go
insert into appl_primary_repository (appl_version_id, repository_id, box_id, folder_id, tenant_id) values ('APV000000000000000000000000002', 'REP000000000000000000000000001', 'BOX000000000000000000000000001', 'FLD000000000000000000000000002', 'T0001')
go
insert into application_contenttype_map (applicationid, contenttypeid, tenantid) values ('APP000000000000000000000000002', 'CTY000000000000000000000000001', 'T0001')
go
insert into kb_contenttypes (content_typeid, type_name) values ('CTY000000000000000000000000001', 'Artwork')
go
insert into kb_ref_contenttype (object_id, object_type, content_typeid, isdefault) values ('FLD000000000000000000000000001', '2003', 'CTY000000000000000000000000001', 1)
go
insert into kb_ref_contenttype (object_id, object_type, content_typeid, isdefault) values ('FLD000000000000000000000000002', '2003', 'CTY000000000000000000000000001', 1)
go
insert into form_master (form_id, form_name) values ('FRM000000000000000000000000001', 'v5appform')
go
update form_version set form_id = 'FRM000000000000000000000000001', form_name = 'v5appform', tenant_id = 'T0001', form_model =
'<model><instance><assettypevid/><assetversionname/><brand/><description/><markets><row><market/></row></markets></instance><bind nodeset="assettypevid" etype="hidden"/><bind nodeset="assetversionname" displayname="Asset type"/><bind nodeset="assetversionname" readonly="true()"/><bind nodeset="brand" displayname="Brand"/><bind nodeset="brand" etype="text"/><bind nodeset="brand" required="true()"/><bind nodeset="brand" maxlength="200"/><bind nodeset="description" displayname="Description"/><bind nodeset="description" etype="textarea"/><bind nodeset="markets" minoccurs="0"/><bind nodeset="markets/market" displayname="Market"/><bind nodeset="markets/market" etype="select"/></model>'
where version_id = 'FRV000000000000000000000000001'
go
update form_parameter set display_name = 'Brand', element_type = 'text', isrepeat = 0 where form_version_id = 'FRV000000000000000000000000001' and element_id = 'brand'
go
update form_parameter set display_name = 'Market', element_type = 'select', isrepeat = 0 where form_version_id = 'FRV000000000000000000000000001' and element_id = 'market'
go
insert into form_parameter (form_version_id, element_id, column_name, isattribute, iscollection, parent, display_name, element_type, isrepeat) values ('FRV000000000000000000000000001', 'assettypevid', 'f_v5appform_v1.assettypevid', 0, 0, null, 'Asset type version', 'hidden', 0)
go
insert into form_parameter (form_version_id, element_id, column_name, isattribute, iscollection, parent, display_name, element_type, isrepeat) values ('FRV000000000000000000000000001', 'assetversionname', 'f_v5appform_v1.assetversionname', 0, 0, null, 'Asset type', 'text', 0)
go
insert into form_parameter (form_version_id, element_id, column_name, isattribute, iscollection, parent, display_name, element_type, isrepeat) values ('FRV000000000000000000000000001', 'description', 'f_v5appform_v1.description', 0, 0, null, 'Description', 'textarea', 0)
go
insert into form_parameter (form_version_id, element_id, column_name, isattribute, iscollection, parent, display_name, element_type, isrepeat) values ('FRV000000000000000000000000001', 'markets', 'f_v5appform_v1_market', 0, 0, null, 'Markets', 'repeat', 1)
go
insert into asset_master (assetid, issystem, assetname, applicationid, currentversionno, active, indexasset, issearch, scope_objecttype, scope_objectid, asset_parentversionid, content_typeid, tenant_id) values ('AST000000000000000000000000003', 0, 'Carton', 'APP000000000000000000000000002', 1, 1, '1', '1', 0, '', 'FRV000000000000000000000000001', 'CTY000000000000000000000000001', 'T0001')
go
insert into asset_master (assetid, issystem, assetname, applicationid, currentversionno, active, indexasset, issearch, scope_objecttype, scope_objectid, asset_parentversionid, content_typeid, tenant_id) values ('AST000000000000000000000000004', 0, 'Leaflet', 'APP000000000000000000000000002', 1, 1, '1', '1', 0, '', 'FRV000000000000000000000000001', 'CTY000000000000000000000000001', 'T0001')
go
insert into asset_version (assetid, assetname, versionid, versionno, applicationid, tenantid, created_by, created_date, schemaxml) values ('AST000000000000000000000000003', 'Carton', 'ASV000000000000000000000000003', 1, 'APP000000000000000000000000002', 'T0001', 'U0001', getdate(),
'<model><instance><assettypevid/><assetversionname/><brand/><description/></instance><bind nodeset="assettypevid" etype="hidden"/><bind nodeset="assetversionname" displayname="Asset type"/><bind nodeset="brand" displayname="Brand"/><bind nodeset="brand" etype="text"/><bind nodeset="brand" required="true()"/><bind nodeset="description" displayname="Description"/><bind nodeset="description" etype="textarea"/></model>')
go
insert into asset_version (assetid, assetname, versionid, versionno, applicationid, tenantid, created_by, created_date, schemaxml) values ('AST000000000000000000000000004', 'Leaflet', 'ASV000000000000000000000000004', 1, 'APP000000000000000000000000002', 'T0001', 'U0001', getdate(),
'<model><instance><assettypevid/><assetversionname/><brand/><markets><row><market/></row></markets></instance><bind nodeset="assettypevid" etype="hidden"/><bind nodeset="assetversionname" displayname="Asset type"/><bind nodeset="brand" displayname="Brand"/><bind nodeset="brand" etype="text"/><bind nodeset="markets" minoccurs="0"/><bind nodeset="markets/market" displayname="Market"/><bind nodeset="markets/market" etype="select"/></model>')
go
insert into kb_contentmap (extension, mimetype) values ('pdf', 'application/pdf')
go
insert into kb_contentmap (extension, mimetype) values ('png', 'image/png')
go
insert into kb_contentmap (extension, mimetype) values ('jpg', 'image/jpeg')
go
insert into kb_contentmap (extension, mimetype) values ('txt', 'text/plain')
go
insert into portal_collection_attribute_master (attribute_id, displayname) values ('ATT000000000000000000000000003', 'Team')
go
insert into portal_collection_list (collection_id, collectionname, attribute_id, collectiontypeid, active) values ('COL000000000000000000000000003', 'Design team', 'ATT000000000000000000000000003', 1, '1')
go
insert into portal_collection_user (collection_id, user_kid) values ('COL000000000000000000000000003', 'U0002')
go
insert into kb_dmssecurity (security_id, object_id, object_type, Primary_perm, Ext_perm, no_of_col, tenant_id) values ('SEC000000000000000000000000002', 'BOX000000000000000000000000001', '2024', 1, 31, 1, 'T0001')
go
insert into kb_dmssecurity_list (security_id, entity_type, entity_id) values ('SEC000000000000000000000000002', 'C', 'COL000000000000000000000000003')
go

-- J2 signup gateway, J6 create a tenant: the signup user (SIGNUPUSER / Signup@123) who signs in at
-- ManageArtworksSignup.aspx, the welcome mail, and a second tenant in the tenant list. J11, J12: both applications
-- shared with T0001, Artwork for jsmith himself and Labels for his collection Europe, the views and tabs of Artwork's
-- version that a new tenant's user gets rights on.
insert into portal_user (user_kid, user_id_fendetec, user_id_nt, user_lastname, user_mailid, tenant_id, kusertype, user_isactivated, user_locked, user_password, password_setdate, language_id, locale_id, user_culture, stylesheet, timezone)
values ('U0004', 'SIGNUPUSER', 'SIGNUPUSER', 'signupuser', 'signup@fendetec.test', 'T0001', 4, 1, 0, 'pbkdf2$10000$lX3nvCruOGsqWvCMvwHJtw==$vI/0YaRvoQwH/PE8ZpZEZLfzLOgTkwJT3VoHtZ7YAY4=', getdate(), '1033', '1033', 'en-US', 'default', 1)
go
insert into artwork_usersetting (userkid, link_valid) values ('U0004', 3)
go
insert into tenant_master (tenant_id, tenant_name, tenant_isactivated, tenant_type) values ('T0001', 'Fendetec demo', 1, 1)
go
insert into portal_tenant (tenant_id, tenant_name, company_id, locale, locale_id, licensed_users) values ('T0002', 'Fendetec trial', '0001', 'en-US', '1033', 5)
go
insert into tenant_db (tenant_id, tenantdbid) values ('T0002', '1')
go
insert into tenant_master (tenant_id, tenant_name, tenant_isactivated, tenant_type) values ('T0002', 'Fendetec trial', 0, 2)
go
insert into portal_msg_email_template (template_id, template_name, message_body) values ('001372A1C6KQ6LAMFSG1KXY768W2CG', 'Signup welcome', '<html><body><p>{USERS}</p>{CONTENT}<p>{FREE_TOCONTACT} support@fendetec.test {FURTHER_HELP}</p><p>{HELPLINK}</p></body></html>')
go
update appl_master set disp_name='Artwork', version_no=1 where appl_id='APP000000000000000000000000001'
go
update appl_version set version_no=1
go
insert into appl_tenant_map (appl_versionid, tenant_id, tenantdbid) select version_id, 'T0001', '1' from appl_version
go
insert into appl_security (object_id, Security_id, Primary_perm, object_type, Entity_type, tenant_id, Ext_perm, no_of_col) values ('APP000000000000000000000000001', 'SEC000000000000000000000000004', '1', '21', 'u', 'T0001', 7, 1)
go
insert into appl_security (object_id, Security_id, Primary_perm, object_type, Entity_type, tenant_id, Ext_perm, no_of_col) values ('APP000000000000000000000000002', 'SEC000000000000000000000000005', '1', '21', 'c', 'T0001', 3, 1)
go
insert into appl_security_list (Security_id, Entity_id) values ('SEC000000000000000000000000004', 'U0002')
go
insert into appl_security_list (Security_id, Entity_id) values ('SEC000000000000000000000000005', 'COL000000000000000000000000001')
go
insert into portal_collection_user (collection_id, user_kid) values ('COL000000000000000000000000001', 'U0002')
go
update portal_collection_attribute_master set attributename=lower(displayname), collectiontypeid='1', tenant_id='T0001'
go
insert into appl_link_data (version_id, object_type, link_data) select 'APV000000000000000000000000001', '2101', view_id from portal_sys_views
go
insert into portal_tabs (tab_id, tab_name, appl_versionid) values ('TAB000000000000000000000000001', 'Home', 'APV000000000000000000000000001')
go
insert into portal_tabs (tab_id, tab_name, appl_versionid) values ('TAB000000000000000000000000002', 'Documents', 'APV000000000000000000000000001')
go

-- J7 profile, J8 user administration: more time zones and languages to choose from; the mail that gives a new
-- user the link to create a password; jsmith's collections (brand: Acme; market: Asia), and the actions
-- jsmith took in the last days (the profile's audit shows the last ten days), with the objects they name.
insert into portal_geo (geo_index, geo_time, geo_display, geo_place) values (2, -5, '(UTC-05:00)', 'Eastern Time (US and Canada)')
go
insert into portal_geo (geo_index, geo_time, geo_display, geo_place) values (3, 1, '(UTC+01:00)', 'Amsterdam, Berlin, Paris, Rome')
go
insert into portal_languages (locale_id, language_name, culture) values ('1031', 'German', 'de-DE')
go
insert into portal_languages (locale_id, language_name, culture) values ('1036', 'French', 'fr-FR')
go
insert into portal_msg_email_template (template_id, template_name, message_body) values ('001CV1BTQ1XMTIWMD7BW2KZJG82DB4', 'Create password', '<html><body><h3>{title}</h3><p>{users}</p><h4>{heading}</h4><p>{content}<p>{FREE_TOCONTACT} support@fendetec.test {FURTHER_HELP}</p><p>{ManageArtworks Team}</p><p>{HELPLINK}</p></body></html>')
go
update portal_collection_attribute_master set attributename=lower(displayname), collectiontypeid='1', tenant_id='T0001'
go
insert into portal_collection_list (collection_id, collectionname, attribute_id) values ('COL000000000000000000000000004', 'Acme', 'ATT000000000000000000000000001')
go
insert into portal_collection_user (collection_id, user_kid) values ('COL000000000000000000000000002', 'U0002')
go
insert into portal_collection_user (collection_id, user_kid) values ('COL000000000000000000000000004', 'U0002')
go
insert into portal_msg_actions (internal_id, action_desc) values (1, 'REQUEST_STARTED')
go
insert into portal_msg_actions (internal_id, action_desc) values (2, 'VIEW_OPENED')
go
insert into msg_event_history (action_id, event_date, object_id, object_type, performed_by) values (1, dateadd(day, -2, getdate()), 'PKG000000000000000000000000001', '9011', 'U0002')
go
insert into msg_event_history (action_id, event_date, object_id, object_type, performed_by) values (2, dateadd(hour, -3, getdate()), 'VIW000000000000000000000000001', '2101', 'U0002')
go
insert into msg_event_history (action_id, event_date, object_id, object_type, performed_by) values (2, dateadd(day, -20, getdate()), 'VIW000000000000000000000000002', '2101', 'U0002')
go

-- J18/J34 registered viewers, J19 share mail, J20 shared links, J21 file types, J22 videos: the PDF viewer takes the
-- extension pdf, the image viewer the document group "Images" (png, jpg); the share mail; the form field
-- smtag_file_type of FRV…1 and the file types it names; mp4 files are stored. artwork_usersetting.link_valid (above) is
-- how many days a shared link lasts.
insert into kb_documentgroup (doc_groupid, group_name) values ('DGP000000000000000000000000801', 'DOCGROUP_IMAGES')
go
update kb_contentmap set doc_groupid = 'DGP000000000000000000000000801' where extension in ('png', 'jpg')
go
insert into kb_file_viewer (viewer_id, viewer_name, viewer_url, isenabled) values ('VIW000000000000000000000000801', 'PDF viewer', '/fendetec/viewerlibrary/pages/pdfviewer.aspx', 1)
go
insert into kb_file_viewer (viewer_id, viewer_name, viewer_url, isenabled) values ('VIW000000000000000000000000802', 'Image viewer', '/fendetec/viewerlibrary/pages/imageviewer.aspx', 1)
go
insert into kb_viewer_extensionlist (viewer_id, document_id, document_name, document_type) values ('VIW000000000000000000000000801', 'pdf', 'pdf', '2014')
go
insert into kb_viewer_extensionlist (viewer_id, document_id, document_name, document_type) values ('VIW000000000000000000000000802', 'DGP000000000000000000000000801', 'DOCGROUP_IMAGES', '2015')
go
insert into portal_msg_email_template (template_id, template_name, message_body) values ('0011T272F27A78OUVABEG5WG0SMXWG', 'Share files', '<html><body><h3>{title}</h3><p>{users}</p><h4>{heading}</h4><p>{content}<p>{FREE_TOCONTACT} support@fendetec.test {FURTHER_HELP}</p><p>{ManageArtworks Team}</p><p>{HELPLINK}</p></body></html>')
go
update form_version set form_model = replace(form_model, '<description/>', '<description/><smtag_file_type/>') where version_id = 'FRV000000000000000000000000001'
go
insert into form_parameter (form_version_id, element_id, column_name, isattribute, iscollection, parent, display_name, element_type, isrepeat) values ('FRV000000000000000000000000001', 'smtag_file_type', 'f_v5appform_v1.smtag_file_type', 0, 0, null, 'File type', 'select', 0)
go
insert into f_artwork_filetype_v1 (form_data_id, filetype, key_name, filetype_id) values ('FDT000000000000000000000000801', 'Artwork', 'AW', 1)
go
insert into f_artwork_filetype_v1 (form_data_id, filetype, key_name, filetype_id) values ('FDT000000000000000000000000802', 'Proof report', 'PR', 8)
go
insert into kb_contentmap (extension, mimetype) values ('mp4', 'video/mp4')
go
-- the content type of the tenant's box (applicationsetting.primaryContentTypeId, which names the share mail's asset type)
insert into kb_ref_contenttype (object_id, object_type, content_typeid, isdefault) values ('BOX000000000000000000000000001', '2024', 'CTY000000000000000000000000001', 0)
go

-- J36, J37, J38 collections: the types of attributes and lists; the attributes brand (master data: its lists come from
-- the brandmaster form's records) and market, two lists each, with their users; the aggregate "Global" of the markets;
-- a view of brand's lists (its display name names the attribute) for the collection administration. Icons are kept
-- as files of the asset type "Icon Asset" of the system application (APP…1001, the default one: default_flag 0) in
-- its folder "Icons" of the tenant's box.
insert into portal_collection_type (collectiontypeid, collectiontypename) values (1, 'System')
go
insert into portal_collection_type (collectiontypeid, collectiontypename) values (2, 'Group')
go
insert into portal_collection_type (collectiontypeid, collectiontypename) values (3, 'Metadata')
go
insert into portal_collection_type (collectiontypeid, collectiontypename) values (4, 'Master data')
go
insert into portal_collection_type (collectiontypeid, collectiontypename) values (5, 'Aggregate')
go
insert into portal_collection_type (collectiontypeid, collectiontypename) values (6, 'My collection')
go
insert into portal_collection_type (collectiontypeid, collectiontypename) values (7, 'All collection')
go
insert into portal_collection_type (collectiontypeid, collectiontypename) values (8, 'Linked collection')
go
update portal_collection_attribute_master set collectiontypeid = case when attribute_id = 'ATT000000000000000000000000001' then '4' when attribute_id = 'ATT000000000000000000000000003' then '1' else '3' end, created_by = 'U0001', created_date = getdate()
go
update portal_collection_list set tenant_id = 'T0001', application_id = 'ALL', active = '1', created_by = 'U0001', created_date = getdate() where tenant_id is null
go
update portal_collection_list set collectiontypeid = 3 where attribute_id = 'ATT000000000000000000000000002'
go
update portal_collection_list set collectiontypeid = 4 where attribute_id = 'ATT000000000000000000000000001'
go
insert into portal_collection_list (collection_id, collectionname, attribute_id, collectiontypeid, active, tenant_id, application_id, created_by, created_date) values ('COL000000000000000000000001001', 'Zenith', 'ATT000000000000000000000000001', 4, '1', 'T0001', 'ALL', 'U0001', getdate())
go
insert into portal_collection_list (collection_id, collectionname, attribute_id, collectiontypeid, active, tenant_id, application_id, operator, created_by, created_date) values ('COL000000000000000000000001002', 'Global', '', 5, '1', 'T0001', 'ALL', 'or', 'U0001', getdate())
go
insert into portal_collection_list_aggregate (parentcollectionid, childcollectionid) values ('COL000000000000000000000001002', 'COL000000000000000000000000001')
go
insert into portal_collection_list_aggregate (parentcollectionid, childcollectionid) values ('COL000000000000000000000001002', 'COL000000000000000000000000002')
go
update portal_collection_user set tenant_id = 'T0001', createdby = 'U0001', createddate = getdate() where tenant_id is null
go
insert into portal_collection_user (collection_id, user_kid, tenant_id, createdby, createddate) values ('COL000000000000000000000001001', 'U0001', 'T0001', 'U0001', getdate())
go
insert into portal_collection_user (collection_id, user_kid, tenant_id, createdby, createddate) values ('COL000000000000000000000000001', 'U0001', 'T0001', 'U0001', getdate())
go
insert into portal_sys_views (view_id, view_name, display_name, object_type, item_id, view_type, tenant_id, sqltype, access_type, rs_xml) values ('VIW000000000000000000000001002', 'brandlists', 'brand', '2105', 'ATT000000000000000000000000001', '1', 'T0001', 1, 0,
'<model><datasetname>brand</datasetname><Query><CommandText>select collection_id, collectionname, active, collection_icon_id from portal_collection_list where attribute_id = ''ATT000000000000000000000000001'' and tenant_id = @tenantid</CommandText></Query></model>')
go
insert into portal_sys_view_display_parameter (view_id, parameter_id, column_name, display_name, display_type, hidden, sort_direction, order_id) values ('VIW000000000000000000000001002', 'PRM000000000000000000000001011', 'collectionname', 'Collection', 2, 0, 'asc', 1)
go
insert into portal_sys_view_display_parameter (view_id, parameter_id, column_name, display_name, display_type, hidden, order_id) values ('VIW000000000000000000000001002', 'PRM000000000000000000000001012', 'active', 'Active', 2, 0, 2)
go
insert into portal_sys_view_display_parameter (view_id, parameter_id, column_name, display_name, display_type, hidden, order_id) values ('VIW000000000000000000000001002', 'PRM000000000000000000000001013', 'collection_icon_id', 'Icon', 2, 1, 3)
go
insert into portal_sys_view_display_parameter (view_id, parameter_id, column_name, display_name, display_type, hidden, order_id) values ('VIW000000000000000000000001002', 'PRM000000000000000000000001014', 'collection_id', 'Id', 2, 1, 4)
go
insert into appl_master (appl_id, appl_name, disp_name, version_no, tenant_id, default_flag) values ('APP000000000000000000000001001', 'System', 'System', 1, 'ALL', 0)
go
insert into appl_version (version_id, appl_id, version_no) values ('APV000000000000000000000001001', 'APP000000000000000000000001001', 1)
go
insert into kb_folder (folderid, box_id, repository_id, folder_name, parent_folderid, vpath) values ('FLD000000000000000000000001001', 'BOX000000000000000000000000001', 'REP000000000000000000000000001', 'Icons', 'FLD000000000000000000000000010', '/root/Icons')
go
insert into appl_primary_repository (appl_version_id, repository_id, box_id, folder_id, tenant_id) values ('APV000000000000000000000001001', 'REP000000000000000000000000001', 'BOX000000000000000000000000001', 'FLD000000000000000000000001001', 'T0001')
go
insert into kb_ref_contenttype (object_id, object_type, content_typeid, isdefault) values ('FLD000000000000000000000001001', '2003', 'CTY000000000000000000000000001', 1)
go
insert into asset_master (assetid, issystem, assetname, applicationid, currentversionno, active, indexasset, issearch, scope_objecttype, scope_objectid, asset_parentversionid, content_typeid, tenant_id) values ('AST000000000000000000000001001', 1, 'Icon Asset', 'APP000000000000000000000001001', 1, 1, '0', '0', 0, '', 'FRV000000000000000000000000001', 'CTY000000000000000000000000001', 'T0001')
go
insert into asset_version (assetid, assetname, versionid, versionno, applicationid, tenantid, created_by, created_date, schemaxml) values ('AST000000000000000000000001001', 'Icon Asset', 'ASV000000000000000000000001001', 1, 'APP000000000000000000000001001', 'T0001', 'U0001', getdate(),
'<model><instance><assettypevid/><assetversionname/></instance><bind nodeset="assettypevid" etype="hidden"/><bind nodeset="assetversionname" displayname="Asset type"/><bind nodeset="assetversionname" readonly="true()"/></model>')
go

-- J39, J40 security: Asia may view and download in the tenant's box (2024); admin has full control (8) of the
-- brandmaster form and jsmith may read, write and modify (7) its records; jsmith's rights on the workflow
-- definitions get their object type (the views' 9), user list and extended rights (initiate and approve).
insert into kb_dmssecurity (security_id, object_id, object_type, Primary_perm, Ext_perm, no_of_col, tenant_id) values ('SEC000000000000000000000001001', 'BOX000000000000000000000000001', '2024', 1, 17, 1, 'T0001')
go
insert into kb_dmssecurity_list (security_id, entity_type, entity_id) values ('SEC000000000000000000000001001', 'c', 'COL000000000000000000000000002')
go
insert into appl_security (object_id, Security_id, Primary_perm, object_type, Entity_type, tenant_id, Ext_perm, no_of_col) values ('FRM000000000000000000000001001', 'SEC000000000000000000000001002', '8', '1702', 'u', 'T0001', 0, 1)
go
insert into appl_security (object_id, Security_id, Primary_perm, object_type, Entity_type, tenant_id, Ext_perm, no_of_col) values ('FRM000000000000000000000001001', 'SEC000000000000000000000001003', '7', '1702', 'u', 'T0001', 0, 1)
go
insert into appl_security_list (Security_id, Entity_id) values ('SEC000000000000000000000001002', 'U0001')
go
insert into appl_security_list (Security_id, Entity_id) values ('SEC000000000000000000000001003', 'U0002')
go
insert into portal_objectsecurity (objectid, user_kid, instance_id) values ('FRM000000000000000000000001001', 'U0001', 'SEC000000000000000000000001002')
go
insert into portal_objectsecurity (objectid, user_kid, instance_id) values ('FRM000000000000000000000001001', 'U0002', 'SEC000000000000000000000001003')
go
update appl_security set object_type = '9', Entity_type = 'u', tenant_id = 'T0001', Ext_perm = 3, no_of_col = 1 where Security_id = 'SEC000000000000000000000000001'
go
insert into appl_security_list (Security_id, Entity_id) values ('SEC000000000000000000000000001', 'U0002')
go

-- J41 the Solr probe's tree (001PS1…) searches the form v5appform, whose brand and market are collection fields; the
-- probe's box (001VJ1…) is secured by the market Europe.
insert into appl_treesearchitems (treeid, objectid, objecttype, tenant_id) values ('001PS1T231XMTJDM8C3MHDWBD2ZNQ8', 'FRV000000000000000000000000001', '1702', 'T0001')
go
insert into metadata_collections (formversionid, fieldname, attribute_id, classificationid) values ('FRV000000000000000000000000001', 'brand', 'ATT000000000000000000000000001', 'brand')
go
insert into metadata_collections (formversionid, fieldname, attribute_id, classificationid) values ('FRV000000000000000000000000001', 'market', 'ATT000000000000000000000000002', 'market')
go
insert into kb_firewall (boxid, collectionid, security_rights) values ('001VJ1V236V5X715FNPC15K0JMH7Z4', 'COL000000000000000000000000001', 1)
go

-- J42 the master-data form "brandmaster" (FRV…1001, linked to Artwork's version) whose new records' brands become
-- lists of the attribute brand, its view "Brands" and two records.
insert into form_master (form_id, form_name) values ('FRM000000000000000000000001001', 'brandmaster')
go
insert into form_version (version_id, form_name, table_name, form_id, tenant_id, form_model) values ('FRV000000000000000000000001001', 'brandmaster', 'f_brandmaster_v1', 'FRM000000000000000000000001001', 'T0001',
'<model><instance><brand/><owner/></instance><bind nodeset="brand" displayname="Brand"/><bind nodeset="brand" etype="text"/><bind nodeset="brand" required="true()"/><bind nodeset="owner" displayname="Owner"/><bind nodeset="owner" etype="text"/></model>')
go
insert into form_parameter (form_version_id, parameter_id, display_type, element_id, column_name, isattribute, iscollection, display_name, element_type, isrepeat) values ('FRV000000000000000000000001001', 'PRM000000000000000000000001001', 2, 'brand', 'f_brandmaster_v1.brand', 0, 0, 'Brand', 'text', 0)
go
insert into form_parameter (form_version_id, parameter_id, display_type, element_id, column_name, isattribute, iscollection, display_name, element_type, isrepeat) values ('FRV000000000000000000000001001', 'PRM000000000000000000000001002', 2, 'owner', 'f_brandmaster_v1.owner', 0, 0, 'Owner', 'text', 0)
go
insert into metadata_collections (formversionid, fieldname, attribute_id) values ('FRV000000000000000000000001001', 'brand', 'ATT000000000000000000000000001')
go
insert into appl_link_data (version_id, object_type, link_data) values ('APV000000000000000000000000001', '1702', 'FRV000000000000000000000001001')
go
insert into portal_sys_views (view_id, view_name, display_name, object_type, item_id, view_type, tenant_id, sqltype, access_type, rs_xml) values ('VIW000000000000000000000001001', 'brands', 'Brands', '1702', 'FRV000000000000000000000001001', '1', 'T0001', 1, 0,
'<model><datasetname>Brands</datasetname><Query><CommandText>select form_data_master.master_id, f_brandmaster_v1.brand, f_brandmaster_v1.owner from form_data_master inner join f_brandmaster_v1 on f_brandmaster_v1.form_data_id = form_data_master.form_data_id where form_data_master.form_version_id = ''FRV000000000000000000000001001''</CommandText></Query></model>')
go
insert into portal_sys_view_display_parameter (view_id, parameter_id, column_name, display_name, display_type, hidden, sort_direction, order_id) values ('VIW000000000000000000000001001', 'PRM000000000000000000000001001', 'brand', 'Brand', 2, 0, 'asc', 1)
go
insert into portal_sys_view_display_parameter (view_id, parameter_id, column_name, display_name, display_type, hidden, order_id) values ('VIW000000000000000000000001001', 'PRM000000000000000000000001002', 'owner', 'Owner', 2, 0, 2)
go
insert into portal_sys_view_display_parameter (view_id, parameter_id, column_name, display_name, display_type, hidden, order_id) values ('VIW000000000000000000000001001', 'PRM000000000000000000000001003', 'master_id', 'Record', 2, 1, 3)
go
insert into form_data_master (master_id, form_data_id, form_version_id, model_xml, current_versionno, lastcheckedinversion, datastatus, created_by, created_date) values ('MST000000000000000000000001001', 'FDT000000000000000000000001001', 'FRV000000000000000000000001001', '<model><instance><brand>Acme</brand><owner>Acme Corporation</owner></instance></model>', 1, 1, 0, 'U0001', getdate())
go
insert into form_data_master (master_id, form_data_id, form_version_id, model_xml, current_versionno, lastcheckedinversion, datastatus, created_by, created_date) values ('MST000000000000000000000001002', 'FDT000000000000000000000001002', 'FRV000000000000000000000001001', '<model><instance><brand>Zenith</brand><owner>Zenith Ltd</owner></instance></model>', 1, 1, 0, 'U0001', getdate())
go
insert into form_data_version (version_id, master_id, form_data_id, model_xml, version_no, created_date) select 'FDV' + substring(master_id, 4, 27), master_id, form_data_id, model_xml, 1, created_date from form_data_master where form_version_id = 'FRV000000000000000000000001001'
go
insert into f_brandmaster_v1 (form_data_id, brand, owner) values ('FDT000000000000000000000001001', 'Acme', 'Acme Corporation')
go
insert into f_brandmaster_v1 (form_data_id, brand, owner) values ('FDT000000000000000000000001002', 'Zenith', 'Zenith Ltd')
go

-- J28 content types: both applications have content type CTY…1 (its form FRM…1 published as FRV…1, whose fields
-- brand and description are classified), shown with Artwork's two views; the control types and page texts of the
-- DMS administration. J29-J35: document groups, asset processors and the document types they take, events,
-- resolutions, profiles, convertors, viewers, the rights that renditions follow and two renditions.
insert into kb_appl_contenttype (application_id, content_typeid, added_by, added_date, tenant_id) values ('APP000000000000000000000000001', 'CTY000000000000000000000000001', 'U0001', getdate(), 'T0001')
go
insert into kb_appl_contenttype (application_id, content_typeid, added_by, added_date, tenant_id) values ('APP000000000000000000000000002', 'CTY000000000000000000000000001', 'U0001', getdate(), 'T0001')
go
update kb_contenttypes set description = 'Artwork files', category_type = 1, viewable = 0 where content_typeid = 'CTY000000000000000000000000001'
go
update kb_contenttype_items set item_type = '1702' where content_typeid = 'CTY000000000000000000000000001'
go
update form_master set display_name = 'Artwork', form_type = '2', locale_id = '1033', created_by = 'U0001', form_html = '<html></html>', form_script = '', form_model = (select form_model from form_version where version_id = 'FRV000000000000000000000000001') where form_id = 'FRM000000000000000000000000001'
go
update form_version set version_no = 1 where version_id = 'FRV000000000000000000000000001'
go
update form_parameter set parameter_id = 'PRM000000000000000000000000901', classification_name = 'brand' where form_version_id = 'FRV000000000000000000000000001' and element_id = 'brand'
go
update form_parameter set parameter_id = 'PRM000000000000000000000000902', classification_name = 'description' where form_version_id = 'FRV000000000000000000000000001' and element_id = 'description'
go
insert into portal_classification (classification_id, classification_name, facet_name) values ('CLS000000000000000000000000901', 'brand', 'brand')
go
insert into portal_classification (classification_id, classification_name, facet_name) values ('CLS000000000000000000000000902', 'description', 'description')
go
insert into form_view (form_id, appl_version_id, view_id, load_status) values ('FRM000000000000000000000000001', 'APV000000000000000000000000001', 'VIW000000000000000000000000001', 1)
go
insert into form_view (form_id, appl_version_id, view_id, load_status) values ('FRM000000000000000000000000001', 'APV000000000000000000000000001', 'VIW000000000000000000000000002', 1)
go
insert into portal_sys_controltypes (controltypeid, controltypename, description, active_status, displayname) values ('CTL000000000000000000000000901', 'textbox', 'One line of text', '1', 'Text box')
go
insert into portal_sys_controltypes (controltypeid, controltypename, description, active_status, displayname) values ('CTL000000000000000000000000902', 'textarea', 'Several lines of text', '1', 'Text area')
go
insert into portal_sys_controltypes (controltypeid, controltypename, description, active_status, displayname) values ('CTL000000000000000000000000903', 'select', 'One value of a list', '1', 'Drop-down list')
go
insert into portal_sys_controltypes (controltypeid, controltypename, description, active_status, displayname) values ('CTL000000000000000000000000904', 'date', 'A date', '0', 'Date')
go
insert into portal_pageconfig (object_id, object_type, text_key, text_value) values ('', '2001', 'DMS_SECURITY_READ', 'Read')
go
insert into portal_pageconfig (object_id, object_type, text_key, text_value) values ('', '2001', 'DMS_SECURITY_WRITE', 'Write')
go
insert into portal_pageconfig (object_id, object_type, text_key, text_value) values ('', '2001', 'DMS_SECURITY_MODIFY', 'Modify')
go
insert into portal_pageconfig (object_id, object_type, text_key, text_value) values ('', '2001', 'DMS_SECURITY_FULLCONTROL', 'Full control')
go
insert into portal_pageconfig (object_id, object_type, text_key, text_value) values ('', '2001', 'DOCGROUP_IMAGES', 'Images')
go
insert into portal_pageconfig (object_id, object_type, text_key, text_value) values ('', '2001', 'DOCGROUP_DOCUMENTS', 'Documents')
go
insert into kb_documentgroup (doc_groupid, group_name) values ('DGR000000000000000000000000901', 'DOCGROUP_IMAGES')
go
insert into kb_documentgroup (doc_groupid, group_name) values ('DGR000000000000000000000000902', 'DOCGROUP_DOCUMENTS')
go
insert into portal_eventprocessor (processor_id, processor_name) values ('001YV85UMR3BJV34', 'Images')
go
insert into portal_eventprocessor (processor_id, processor_name) values ('001YV85UMR3BJPDF', 'PDF')
go
insert into portal_eventprocessor (processor_id, processor_name) values ('001YV85UMR3BJPEG', 'JPEG')
go
insert into portal_eventprocessor (processor_id, processor_name) values ('001YV85UMR3CQQAR', 'Video')
go
insert into portal_eventprocessor (processor_id, processor_name) values ('001YV85UMR3CQQAO', 'Zip')
go
insert into kb_assetprocessor_inputlist (processor_id, document_id, document_name, document_type) values ('001YV85UMR3BJV34', 'DGR000000000000000000000000901', 'DOCGROUP_IMAGES', '2015')
go
insert into kb_assetprocessor_inputlist (processor_id, document_id, document_name, document_type) values ('001YV85UMR3BJV34', 'png', 'png', '2014')
go
insert into kb_assetprocessor_inputlist (processor_id, document_id, document_name, document_type) values ('001YV85UMR3BJPDF', 'pdf', 'pdf', '2014')
go
insert into portal_msg_subscribeevents (module_id, object_type, event_name, lang_key, event_id) values ('2', '2001', 'fileupload', 'EVENT_FILEUPLOAD', '20')
go
insert into portal_msg_subscribeevents (module_id, object_type, event_name, lang_key, event_id) values ('2', '2001', 'filecheckin', 'EVENT_FILECHECKIN', '24')
go
insert into kb_thumbnails (thumb_id, thumb_text) values ('199x199', '199 x 199')
go
insert into kb_thumbnails (thumb_id, thumb_text) values ('800x600', '800 x 600')
go
insert into kb_profilemaster (profile_id, profile_name, assetprocessorid, settings, isenable, tenant_id) values ('PRF000000000000000000000000901', 'Web preview', '001YV85UMR3BJV34', '<setting><conversion output="jpg" content="native"><watermark set="true" resolution="800x600"><visibletext>on</visibletext><content>Preview</content><textopacity>40</textopacity></watermark></conversion></setting>', 1, 'T0001')
go
insert into kb_profilemaster (profile_id, profile_name, assetprocessorid, settings, isenable, tenant_id) values ('PRF000000000000000000000000902', 'Thumbnail', '001YV85UMR3BJV34', '<setting><conversion output="jpg" content="native"><watermark set="true" resolution="199x199"></watermark></conversion></setting>', 1, 'T0001')
go
insert into kb_convertor (convertor_id, convertor_name, document_id, document_type, processor_id, profile_id, assettype_id, event_id, convertor_type, repository_id, box_id, tenant_id) values ('CNV000000000000000000000000901', 'PNG preview', 'png', '2014', '001YV85UMR3BJV34', 'PRF000000000000000000000000901', '0', '20', 35, '', '', 'T0001')
go
insert into kb_convertor (convertor_id, convertor_name, document_id, document_type, processor_id, profile_id, assettype_id, event_id, convertor_type, repository_id, box_id, tenant_id) values ('CNV000000000000000000000000902', 'PNG thumbnail', 'png', '2014', '001YV85UMR3BJV34', 'PRF000000000000000000000000902', '0', '24', 37, 'REP000000000000000000000000001', 'BOX000000000000000000000000001', 'T0001')
go
insert into kb_rights_config (readcontent, allowdown) values (1, 2)
go
insert into kb_rendition (rendition_id, rendition_name, document_id, document_type, rendition_type, convertor_id, useraccesstype, viewer_id, repository_id, box_id, tenant_id) values ('REN000000000000000000000000901', 'PNG preview for readers', 'png', '2014', 35, 'CNV000000000000000000000000901', '2016', 'VIW000000000000000000000000802', '', '', 'T0001')
go
insert into kb_rendition (rendition_id, rendition_name, document_id, document_type, rendition_type, convertor_id, useraccesstype, viewer_id, repository_id, box_id, tenant_id) values ('REN000000000000000000000000902', 'PNG thumbnail in the box', 'png', '2014', 37, 'CNV000000000000000000000000902', '2017', 'VIW000000000000000000000000802', 'REP000000000000000000000000001', 'BOX000000000000000000000000001', 'T0001')
go
insert into kb_rendition_config (rendition_id, event_id, inputcontent, outputcontent) values ('REN000000000000000000000000901', '3', 1, 2)
go
insert into kb_rendition_config (rendition_id, event_id, inputcontent, outputcontent) values ('REN000000000000000000000000901', '22', 1, 1)
go
insert into kb_rendition_config (rendition_id, event_id, inputcontent, outputcontent) values ('REN000000000000000000000000902', '3', 1, 2)
go

-- J43-J47 workflow engine: the seeded requests' instances and participants take their definition and state; DEF…1
-- (Artwork approval: Start, Design by jsmith, Review by admin with an e-signature, which may not change the title,
-- then the end, activity 2; Review may reject back to Design) and DEF…2 (Change request: Start, then Assess by admin
-- and jsmith in parallel, which accepts to the end or returns to Start), each with its start form (artworkrequest:
-- title, brand and its documents, files of the DMS; changerequest: summary, reason); the history view of each
-- definition; the work item in "My tasks"; T0001 asks for e-signatures; the folder of the tenant's box that a
-- request's files are uploaded to.
update wf_instance set process_id = (select definition_id from wf_package where wf_package.package_id = wf_instance.package_id), instance_status = (select case when package_status = 1 then 1 else 2 end from wf_package where wf_package.package_id = wf_instance.package_id)
go
update wf_participant set participant_instance_id = 'PIN' + substring(workitem_id, 4, 27), participant_type = 5, participant_status = (select case when workitem_status = 1 then 1 else 2 end from wf_workitem where wf_workitem.workitem_id = wf_participant.workitem_id)
go
update wf_definition set version_no = 4 where definition_id = 'DEF000000000000000000000000001'
go
update wf_definition_activity set esignature = 1 where process_id = 'DEF000000000000000000000000001' and activity_id = 'ACT000000000000000000000000002'
go
update portal_tenant set cfr_flag = 1 where tenant_id = 'T0001'
go
insert into wf_definition_activity (process_id, activity_id, activity_name, activity_type, parallel) values ('DEF000000000000000000000000001', '2', 'End', 2, null)
go
insert into wf_definition_activity (process_id, activity_id, activity_name, activity_type, parallel) values ('DEF000000000000000000000000002', '1', 'Start', 3, null)
go
insert into wf_definition_activity (process_id, activity_id, activity_name, activity_type, parallel) values ('DEF000000000000000000000000002', 'ACT000000000000000000000001101', 'Assess', 3, 1)
go
insert into wf_definition_activity (process_id, activity_id, activity_name, activity_type, parallel) values ('DEF000000000000000000000000002', '2', 'End', 2, null)
go
insert into wf_definition_transition (process_id, transition_id, from_activity_id, to_activity_id, transition_name, display_name, confirm_message) values ('DEF000000000000000000000000001', 'TRN000000000000000000000001101', '1', 'ACT000000000000000000000000001', 'submit', 'Submit', null)
go
insert into wf_definition_transition (process_id, transition_id, from_activity_id, to_activity_id, transition_name, display_name, confirm_message) values ('DEF000000000000000000000000001', 'TRN000000000000000000000001102', 'ACT000000000000000000000000001', 'ACT000000000000000000000000002', 'sendforreview', 'Send for review', null)
go
insert into wf_definition_transition (process_id, transition_id, from_activity_id, to_activity_id, transition_name, display_name, confirm_message) values ('DEF000000000000000000000000001', 'TRN000000000000000000000001103', 'ACT000000000000000000000000002', '2', 'approve', 'Approve', 'Approve the artwork?')
go
insert into wf_definition_transition (process_id, transition_id, from_activity_id, to_activity_id, transition_name, display_name, confirm_message) values ('DEF000000000000000000000000001', 'TRN000000000000000000000001104', 'ACT000000000000000000000000002', 'ACT000000000000000000000000001', 'reject', 'Reject', null)
go
insert into wf_definition_transition (process_id, transition_id, from_activity_id, to_activity_id, transition_name, display_name, confirm_message) values ('DEF000000000000000000000000002', 'TRN000000000000000000000001105', '1', 'ACT000000000000000000000001101', 'submit', 'Submit', null)
go
insert into wf_definition_transition (process_id, transition_id, from_activity_id, to_activity_id, transition_name, display_name, confirm_message) values ('DEF000000000000000000000000002', 'TRN000000000000000000000001106', 'ACT000000000000000000000001101', '2', 'accept', 'Accept', null)
go
insert into wf_definition_transition (process_id, transition_id, from_activity_id, to_activity_id, transition_name, display_name, confirm_message) values ('DEF000000000000000000000000002', 'TRN000000000000000000000001107', 'ACT000000000000000000000001101', '1', 'return', 'Return', null)
go
insert into wf_definition_participant (process_id, activity_id, participant_id, participant_name, participant_type) values ('DEF000000000000000000000000001', '1', 'PAR000000000000000000000001101', null, 1)
go
insert into wf_definition_participant (process_id, activity_id, participant_id, participant_name, participant_type) values ('DEF000000000000000000000000001', 'ACT000000000000000000000000001', 'PAR000000000000000000000001102', 'U0002', 5)
go
insert into wf_definition_participant (process_id, activity_id, participant_id, participant_name, participant_type) values ('DEF000000000000000000000000001', 'ACT000000000000000000000000002', 'PAR000000000000000000000001103', 'U0001', 5)
go
insert into wf_definition_participant (process_id, activity_id, participant_id, participant_name, participant_type) values ('DEF000000000000000000000000002', '1', 'PAR000000000000000000000001104', null, 1)
go
insert into wf_definition_participant (process_id, activity_id, participant_id, participant_name, participant_type) values ('DEF000000000000000000000000002', 'ACT000000000000000000000001101', 'PAR000000000000000000000001105', 'U0001', 5)
go
insert into wf_definition_participant (process_id, activity_id, participant_id, participant_name, participant_type) values ('DEF000000000000000000000000002', 'ACT000000000000000000000001101', 'PAR000000000000000000000001106', 'U0002', 5)
go
insert into form_version (version_id, form_name, table_name, tenant_id, form_model) values ('FRV000000000000000000000001101', 'artworkrequest', 'f_artworkrequest_v1', 'T0001',
'<model><instance><title/><brand/><documents/></instance><bind nodeset="title" displayname="Title"/><bind nodeset="title" etype="text"/><bind nodeset="title" required="true()"/><bind nodeset="brand" displayname="Brand"/><bind nodeset="brand" etype="text"/><bind nodeset="documents" displayname="Documents"/><bind nodeset="documents/file_id" displayname="Document"/><bind nodeset="documents/file_id" etype="file"/></model>')
go
insert into form_version (version_id, form_name, table_name, tenant_id, form_model) values ('FRV000000000000000000000001102', 'changerequest', 'f_changerequest_v1', 'T0001',
'<model><instance><summary/><reason/></instance><bind nodeset="summary" displayname="Summary"/><bind nodeset="summary" etype="text"/><bind nodeset="reason" displayname="Reason"/><bind nodeset="reason" etype="textarea"/></model>')
go
insert into form_parameter (form_version_id, parameter_id, display_type, element_id, column_name, isattribute, iscollection, parent, display_name, element_type, isrepeat) values ('FRV000000000000000000000001101', 'PRM000000000000000000000001101', 2, 'title', 'f_artworkrequest_v1.title', 0, 0, null, 'Title', 'text', 0)
go
insert into form_parameter (form_version_id, parameter_id, display_type, element_id, column_name, isattribute, iscollection, parent, display_name, element_type, isrepeat) values ('FRV000000000000000000000001101', 'PRM000000000000000000000001102', 2, 'brand', 'f_artworkrequest_v1.brand', 0, 0, null, 'Brand', 'text', 0)
go
insert into form_parameter (form_version_id, parameter_id, display_type, element_id, column_name, isattribute, iscollection, parent, display_name, element_type, isrepeat) values ('FRV000000000000000000000001101', 'PRM000000000000000000000001103', 2, 'documents', 'f_artworkrequest_v1_documents', 0, 0, null, 'Documents', 'repeat', 1)
go
insert into form_parameter (form_version_id, parameter_id, display_type, element_id, column_name, isattribute, iscollection, parent, display_name, element_type, isrepeat) values ('FRV000000000000000000000001101', 'PRM000000000000000000000001104', 18, 'file_id', 'f_artworkrequest_v1_documents.file_id', 0, 0, 'PRM000000000000000000000001103', 'Document', 'file', 0)
go
insert into form_parameter (form_version_id, parameter_id, display_type, element_id, column_name, isattribute, iscollection, parent, display_name, element_type, isrepeat) values ('FRV000000000000000000000001102', 'PRM000000000000000000000001105', 2, 'summary', 'f_changerequest_v1.summary', 0, 0, null, 'Summary', 'text', 0)
go
insert into form_parameter (form_version_id, parameter_id, display_type, element_id, column_name, isattribute, iscollection, parent, display_name, element_type, isrepeat) values ('FRV000000000000000000000001102', 'PRM000000000000000000000001106', 2, 'reason', 'f_changerequest_v1.reason', 0, 0, null, 'Reason', 'textarea', 0)
go
insert into wf_definition_form (process_id, activity_id, form_version_id, form_name) values ('DEF000000000000000000000000001', '1', 'FRV000000000000000000000001101', 'artworkrequest')
go
insert into wf_definition_form (process_id, activity_id, form_version_id, form_name) values ('DEF000000000000000000000000002', '1', 'FRV000000000000000000000001102', 'changerequest')
go
insert into wf_definition_readonly (process_id, activity_id, form_name, element_id) values ('DEF000000000000000000000000001', 'ACT000000000000000000000000002', 'artworkrequest', 'title')
go
insert into portal_sys_views (view_id, view_name, display_name, object_type, item_id, view_type, tenant_id, sqltype, access_type, rs_xml) values ('VIW000000000000000000000001101', 'history', 'History', '9', 'DEF000000000000000000000000001', '2', 'T0001', 1, 0,
'<model><datasetname>History</datasetname><Query><CommandText>select wf_workitem_history.activity_name as [workitem.name], wf_participant_history.transition_name as [link.name], portal_user.user_lastname as [participant.fullname], wf_workitem_history.workitem_asd as [workitem.actualstartdate], wf_participant_history.participant_aed as [workitem.actualenddate], wf_workitem_history.workitem_id as [workitem.workitemid], wf_workitem_history.instance_no as [workitem.instanceno], wf_participant_history.participant_aed as sortdate from wf_workitem_history inner join wf_instance on wf_instance.instance_id = wf_workitem_history.instance_id inner join wf_participant_history on wf_participant_history.workitem_history_id = wf_workitem_history.workitem_history_id inner join portal_user on portal_user.user_kid = wf_participant_history.participant_name where wf_instance.package_id = @wf_packageid union all select wf_workitem.activity_name, wf_transition.display_name, portal_user.user_lastname, wf_workitem.workitem_asd, wf_participant.participant_aed, wf_workitem.workitem_id, wf_workitem.instance_no, isnull(wf_participant.participant_aed, getdate()) from wf_workitem inner join wf_instance on wf_instance.instance_id = wf_workitem.instance_id inner join wf_participant on wf_participant.workitem_id = wf_workitem.workitem_id and wf_participant.participant_status in (1, 2) inner join portal_user on portal_user.user_kid = wf_participant.participant_name left join wf_transition on wf_transition.transition_instance_id = wf_participant.transition_id where wf_instance.package_id = @wf_packageid and wf_workitem.workitem_status = 1</CommandText></Query></model>')
go
insert into portal_sys_view_display_parameter (view_id, parameter_id, column_name, display_name, display_type, hidden, sort_direction, order_id) values ('VIW000000000000000000000001101', 'PRM000000000000000000000001110', 'sortdate', 'Date', 4, 1, 'asc', 1)
go
insert into portal_sys_views (view_id, view_name, display_name, object_type, item_id, view_type, tenant_id, sqltype, access_type, rs_xml) values ('VIW000000000000000000000001102', 'history', 'History', '9', 'DEF000000000000000000000000002', '2', 'T0001', 1, 0,
'<model><datasetname>History</datasetname><Query><CommandText>select wf_workitem_history.activity_name as [workitem.name], wf_participant_history.transition_name as [link.name], portal_user.user_lastname as [participant.fullname], wf_workitem_history.workitem_asd as [workitem.actualstartdate], wf_participant_history.participant_aed as [workitem.actualenddate], wf_workitem_history.workitem_id as [workitem.workitemid], wf_workitem_history.instance_no as [workitem.instanceno], wf_participant_history.participant_aed as sortdate from wf_workitem_history inner join wf_instance on wf_instance.instance_id = wf_workitem_history.instance_id inner join wf_participant_history on wf_participant_history.workitem_history_id = wf_workitem_history.workitem_history_id inner join portal_user on portal_user.user_kid = wf_participant_history.participant_name where wf_instance.package_id = @wf_packageid union all select wf_workitem.activity_name, wf_transition.display_name, portal_user.user_lastname, wf_workitem.workitem_asd, wf_participant.participant_aed, wf_workitem.workitem_id, wf_workitem.instance_no, isnull(wf_participant.participant_aed, getdate()) from wf_workitem inner join wf_instance on wf_instance.instance_id = wf_workitem.instance_id inner join wf_participant on wf_participant.workitem_id = wf_workitem.workitem_id and wf_participant.participant_status in (1, 2) inner join portal_user on portal_user.user_kid = wf_participant.participant_name left join wf_transition on wf_transition.transition_instance_id = wf_participant.transition_id where wf_instance.package_id = @wf_packageid and wf_workitem.workitem_status = 1</CommandText></Query></model>')
go
insert into portal_sys_view_display_parameter (view_id, parameter_id, column_name, display_name, display_type, hidden, sort_direction, order_id) values ('VIW000000000000000000000001102', 'PRM000000000000000000000001110', 'sortdate', 'Date', 4, 1, 'asc', 1)
go
insert into portal_sys_view_display_parameter (view_id, parameter_id, column_name, display_name, display_type, hidden, sort_direction, order_id) values ('VIW000000000000000000000000001', 'PRM000000000000000000000001111', 'workitem_id', 'Work item', 2, 1, null, 5)
go
insert into kb_folder (folderid, box_id, repository_id, folder_name, parent_folderid, vpath) values ('FLD000000000000000000000001101', 'BOX000000000000000000000000001', 'REP000000000000000000000000001', 'Fendetec demo', 'FLD000000000000000000000000010', '/root/Fendetec demo')
go
insert into kb_ref_contenttype (object_id, object_type, content_typeid, isdefault) values ('FLD000000000000000000000001101', '2003', 'CTY000000000000000000000000001', 1)
go

-- J24, J25: the viewer's roles (portal_role_master.role_name names an access area of viewerAnnotations.aspx.cs; role_full_name
-- "WF" is a workflow role). admin holds both: he annotates a workflow step of his own (ViewWFAnnotation) and is shown
-- who else annotated a version (ViewWFOthersAnnotation); jsmith holds neither.
insert into portal_role_master (role_id, role_name, role_full_name) values ('ROL000000000000000000000001401', 'View WF Annotation', 'WF')
go
insert into portal_role_master (role_id, role_name, role_full_name) values ('ROL000000000000000000000001402', 'View WF Others Annotation', 'WF')
go
insert into portal_roleuser (role_id, user_kid, tenant_id) values ('ROL000000000000000000000001401', 'U0001', 'T0001')
go
insert into portal_roleuser (role_id, user_kid, tenant_id) values ('ROL000000000000000000000001402', 'U0001', 'T0001')
go

-- J52, J53 checklists: two groups of two items each, secured to the seeded collections: "Artwork review" (the
-- barcode for the market Europe, the logo for the brand Acme, a master-data collection that applies to a request of
-- that brand) applies to the steps of DEF…1; "Print review" (the colours for the Design team, the legal text for Asia)
-- to no definition
update wf_definition set tenant_id = 'T0001'
go
insert into artwork_checklistitems (checklistid, name, displayname, status, description, addedby, addeddate, tenant_id) values ('CHK000000000000000000000001301', 'barcode', 'Barcode scans', 'True', N'The barcode scans at the grade asked', 'U0001', getdate(), 'T0001')
go
insert into artwork_checklistitems (checklistid, name, displayname, status, description, addedby, addeddate, tenant_id) values ('CHK000000000000000000000001302', 'logo', 'Brand logo approved', 'True', N'The logo is the brand''s approved one', 'U0001', getdate(), 'T0001')
go
insert into artwork_checklistitems (checklistid, name, displayname, status, description, addedby, addeddate, tenant_id) values ('CHK000000000000000000000001303', 'colours', 'Colours match', 'True', N'The colours match the proof', 'U0001', getdate(), 'T0001')
go
insert into artwork_checklistitems (checklistid, name, displayname, status, description, addedby, addeddate, tenant_id) values ('CHK000000000000000000000001304', 'legaltext', 'Legal text present', 'True', N'The legal text of the market is there', 'U0001', getdate(), 'T0001')
go
insert into checklist_collection (checklistid, collectionitems) values ('CHK000000000000000000000001301', 'COL000000000000000000000000001')
go
insert into checklist_collection (checklistid, collectionitems) values ('CHK000000000000000000000001302', 'COL000000000000000000000000004')
go
insert into checklist_collection (checklistid, collectionitems) values ('CHK000000000000000000000001303', 'COL000000000000000000000000003')
go
insert into checklist_collection (checklistid, collectionitems) values ('CHK000000000000000000000001304', 'COL000000000000000000000000002')
go
insert into checklist_grouplist (groupid, name, status, addedby, addeddate, tenant_id) values ('GRP000000000000000000000001301', 'Artwork review', 'True', 'U0001', getdate(), 'T0001')
go
insert into checklist_grouplist (groupid, name, status, addedby, addeddate, tenant_id) values ('GRP000000000000000000000001302', 'Print review', 'True', 'U0001', getdate(), 'T0001')
go
insert into artwork_group_checklistitems (checklist_group_id, checklist_id) values ('GRP000000000000000000000001301', 'CHK000000000000000000000001301')
go
insert into artwork_group_checklistitems (checklist_group_id, checklist_id) values ('GRP000000000000000000000001301', 'CHK000000000000000000000001302')
go
insert into artwork_group_checklistitems (checklist_group_id, checklist_id) values ('GRP000000000000000000000001302', 'CHK000000000000000000000001303')
go
insert into artwork_group_checklistitems (checklist_group_id, checklist_id) values ('GRP000000000000000000000001302', 'CHK000000000000000000000001304')
go
insert into artwork_group_relateditems (relateditem_id, checklist_group_id) values ('DEF000000000000000000000000001', 'GRP000000000000000000000001301')
go

-- J48-J51 workflow actions: the seeded definitions' creator; DEF…1's start form parameter that its association with
-- DEF…2 maps (its title becomes the change request's summary) and its association with its own activity Design;
-- DEF…2's association with DEF…1 (unmapped); a move setting of Artwork over DEF…1's Design and Review
update wf_definition set definition_creator = 'U0001', definition_createdate = getdate(), cur_versionid = definition_id
go
insert into wf_definition_process (process_id, definition_id, access_type) values ('DEF000000000000000000000000001', 'DEF000000000000000000000000001', 1)
go
insert into wf_definition_process (process_id, definition_id, access_type) values ('DEF000000000000000000000000002', 'DEF000000000000000000000000002', 1)
go
insert into wf_definition_parameter (process_id, parameter_id, parameter_type, ismultiple) values ('DEF000000000000000000000000001', 'artworkrequest.title', 1, 0)
go
insert into wf_definition_parameter (process_id, parameter_id, parameter_type, ismultiple) values ('DEF000000000000000000000000001', 'artworkrequest.brand', 1, 0)
go
insert into wf_definition_parameter (process_id, parameter_id, parameter_type, ismultiple) values ('DEF000000000000000000000000002', 'changerequest.summary', 1, 0)
go
insert into wf_def_associations (association_id, definition_id, association_name, confirm_msg, asoc_definitionid, param_mapping, activity_id) values ('ASC000000000000000000000001201', 'DEF000000000000000000000000001', 'Raise a change request', 'Start a change request for this artwork?', 'DEF000000000000000000000000002', 1, '1')
go
insert into wf_def_assoc_param (association_id, parameter_id, assoc_param) values ('ASC000000000000000000000001201', 'changerequest.summary', 'artworkrequest.title')
go
insert into wf_def_associations (association_id, definition_id, association_name, confirm_msg, asoc_definitionid, param_mapping, activity_id) values ('ASC000000000000000000000001202', 'DEF000000000000000000000000001', 'Redesign', 'Open the design again?', 'DEF000000000000000000000000001', 0, 'ACT000000000000000000000000001')
go
insert into wf_def_associations (association_id, definition_id, association_name, confirm_msg, asoc_definitionid, param_mapping, activity_id) values ('ASC000000000000000000000001203', 'DEF000000000000000000000000002', 'Raise an artwork request', null, 'DEF000000000000000000000000001', 0, '1')
go
insert into wf_move_config (move_id, appl_id, process_id, active, tenantid) values ('MOV000000000000000000000001201', 'APP000000000000000000000000001', 'DEF000000000000000000000000001', 1, 'T0001')
go
insert into wf_move_items (move_id, activity_id) values ('MOV000000000000000000000001201', 'ACT000000000000000000000000001')
go
insert into wf_move_items (move_id, activity_id) values ('MOV000000000000000000000001201', 'ACT000000000000000000000000002')
go
