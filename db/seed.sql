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
