-- Tables that the library's own code reads and writes (SQL Server DDL).
-- Statements are separated by ";" at the end of a line.

CREATE TABLE tb_last_id (
	tb_name NVARCHAR(255) NOT NULL PRIMARY KEY,
	last_id BIGINT NOT NULL,
	modified_on DATETIME NULL
);

CREATE TABLE tb_co_last_id (
	co_id BIGINT NOT NULL,
	tb_name NVARCHAR(255) NOT NULL,
	last_id BIGINT NOT NULL,
	modified_on DATETIME NULL,
	CONSTRAINT pk_tb_co_last_id PRIMARY KEY (co_id, tb_name)
);

CREATE TABLE tb_log (
	log_id BIGINT NOT NULL PRIMARY KEY,
	log_type_id INT NOT NULL,
	workstation NVARCHAR(255) NULL,
	uid NVARCHAR(255) NULL,
	msg NVARCHAR(MAX) NULL,
	remarks NVARCHAR(255) NULL,
	is_sent INT NULL,
	app_id INT NULL,
	module_id INT NULL,
	co_id BIGINT NULL,
	modified_on DATETIME NULL,
	modified_by NVARCHAR(255) NULL,
	created_on DATETIME NULL,
	created_by NVARCHAR(255) NULL
);

CREATE TABLE tb_mail (
	row_id BIGINT NOT NULL PRIMARY KEY,
	row_guid UNIQUEIDENTIFIER NOT NULL,
	send_to_email NVARCHAR(MAX) NULL,
	cc_to_email NVARCHAR(MAX) NULL,
	subject NVARCHAR(255) NULL,
	body_text NVARCHAR(MAX) NULL,
	attach_file NVARCHAR(MAX) NULL,
	created_on DATETIME NULL,
	sent_status_id INT NOT NULL,
	sent_on DATETIME NULL,
	mail_type_id INT NULL,
	reply_to NVARCHAR(MAX) NULL
);

CREATE TABLE tb_sys_prop (
	sys_prop_id BIGINT NOT NULL PRIMARY KEY,
	org_id BIGINT NOT NULL,
	co_id BIGINT NOT NULL,
	prop_group NVARCHAR(255) NOT NULL,
	prop_name NVARCHAR(255) NOT NULL,
	prop_value NVARCHAR(MAX) NULL,
	modified_on DATETIME NULL,
	modified_by NVARCHAR(255) NULL,
	created_on DATETIME NULL,
	created_by NVARCHAR(50) NULL,
	row_guid UNIQUEIDENTIFIER NOT NULL
);

CREATE TABLE tb_sys_prop_bin (
	sys_prop_bin_id UNIQUEIDENTIFIER NOT NULL PRIMARY KEY,
	prop_group NVARCHAR(255) NULL,
	prop_name NVARCHAR(255) NULL,
	prop_value VARBINARY(MAX) NULL,
	org_id BIGINT NULL,
	co_id BIGINT NULL,
	created_on DATETIME NULL,
	created_by NVARCHAR(255) NULL,
	modified_on DATETIME NULL,
	modified_by NVARCHAR(255) NULL
);

CREATE TABLE tb_rpt_schedule (
	rpt_schedule_id INT NOT NULL PRIMARY KEY,
	rpt_schedule_code NVARCHAR(20) NULL,
	rpt_schedule_desc NVARCHAR(255) NULL,
	rpt_id INT NOT NULL,
	schedule_type_id INT NOT NULL,
	interval INT NULL,
	interval_type_id INT NULL,
	repeat_on NVARCHAR(255) NULL,
	run_at NVARCHAR(20) NULL,
	stop_at NVARCHAR(20) NULL,
	next_process_time DATETIME NULL,
	alert_count INT NULL,
	subject_for_success NVARCHAR(255) NULL,
	msg_for_success NVARCHAR(MAX) NULL,
	subject_for_failure NVARCHAR(255) NULL,
	msg_for_failure NVARCHAR(MAX) NULL,
	row_guid UNIQUEIDENTIFIER NULL,
	created_on DATETIME NULL,
	created_by NVARCHAR(255) NULL,
	modified_on DATETIME NULL,
	modified_by NVARCHAR(255) NULL
);
