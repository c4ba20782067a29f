-- The example's own tables, made with src/DB/schema.sql when the database is new.

CREATE TABLE tb_item (
	item_id BIGINT NOT NULL PRIMARY KEY,
	row_guid UNIQUEIDENTIFIER NOT NULL,
	item_name NVARCHAR(100) NOT NULL,
	price DECIMAL(18,2) NULL,
	due_on DATETIME NULL,
	due_time DATETIME NULL,
	category NVARCHAR(20) NULL,
	priority INT NULL,
	op INT NULL,
	tags NVARCHAR(100) NULL,
	size NVARCHAR(10) NULL,
	urgent INT NULL,
	output_fmt INT NULL,
	color NVARCHAR(20) NULL,
	is_active BIT NULL,
	created_on DATETIME NULL,
	created_by NVARCHAR(50) NULL,
	modified_on DATETIME NULL,
	modified_by NVARCHAR(50) NULL
);

CREATE TABLE tb_item_note (
	note_id BIGINT NOT NULL PRIMARY KEY,
	item_id BIGINT NOT NULL,
	note NVARCHAR(200) NULL
);
