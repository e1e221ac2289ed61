-- The tables of the file store (016 FileSystemManager) and the XML store (023 XMLManager) in a tenant's database.
-- DataManager runs this before its first statement for a tenant, unless the comment set at the end is there already
-- (the ALTERs below would wait for the transactions open on those tables); every statement may run again.
-- Names are left unquoted, so the SQL the callers write (Update ALFS_FOLDER set ...) finds them in lower case.

-- The durable log: one row per file operation of a transaction (PARAMETERINFO holds <PARAMETERS><PARAM>...).
CREATE TABLE IF NOT EXISTS ALFS_DURABLELOG (
    LOGID bigserial PRIMARY KEY,
    TRANSACTIONID bigint NOT NULL,
    OPERATION text,
    PARAMETERINFO xml,
    ONMEDIASERVER text,
    MEDIASERVERURL text,
    STATUS text,
    ISXMLOPERATION int NOT NULL DEFAULT 0,
    MOREINFO text,
    CREATEDON timestamp,
    MODIFIEDON timestamp);
CREATE INDEX IF NOT EXISTS ALFS_DURABLELOG_TRANSACTION ON ALFS_DURABLELOG (TRANSACTIONID);

-- Stored files: the file itself is PATH\FILEID.
CREATE TABLE IF NOT EXISTS ALFS_FILE (
    FILEID bigint PRIMARY KEY,
    OBJECTID bigint,
    OBJECTTYPE text,
    SCHEMAID bigint,
    NAME text,
    DISPLAYNAME text,
    DESCRIPTION text,
    PATH text,
    CREATEDBY bigint,
    CREATEDON timestamp,
    MODIFIEDBY bigint,
    MODIFIEDON timestamp,
    ONMEDIASERVER text,
    MEDIASERVERURL text,
    FILESIZE bigint);
CREATE INDEX IF NOT EXISTS ALFS_FILE_OBJECT ON ALFS_FILE (OBJECTID, SCHEMAID);

-- Folders under a mount point, each holding up to MAXFILECOUNT files.
CREATE TABLE IF NOT EXISTS ALFS_FOLDER (
    FOLDERID bigint PRIMARY KEY,
    PATH text,
    NOOFFILES int,
    STATUS text,
    MOUNTPOINT text,
    CREATIONDATE timestamp,
    ONMEDIASERVER text,
    MEDIASERVERURL text);

CREATE TABLE IF NOT EXISTS ALFS_BINDER (
    BINDERID bigint PRIMARY KEY,
    NAME text,
    OBJECTID bigint,
    OBJECTTYPE text,
    DESCRIPTION text,
    SCHEMAID bigint,
    CREATEDBY bigint,
    CREATEDON timestamp,
    MODIFIEDBY bigint,
    MODIFIEDON timestamp);

CREATE TABLE IF NOT EXISTS ALFS_ASSOFILEBINDER (
    ASSOCIATIONID bigint PRIMARY KEY,
    BINDERID bigint,
    FILEID bigint,
    SEQUENCEORDER bigint);

-- The object manager's types and their fields, as the file store looks them up: the entity and facet types
-- (their TypeID in the data model) and one SCHEMA row per field of a type. A file field is searchable unless its
-- row says otherwise.
CREATE TABLE IF NOT EXISTS ALOM_ENTITYTYPE (
    ENTITYTYPEID bigint PRIMARY KEY,
    ENTITYTYPENAME text);
CREATE TABLE IF NOT EXISTS ALOM_FACETTYPE (
    FACETTYPEID bigint PRIMARY KEY,
    FACETTYPENAME text);
CREATE TABLE IF NOT EXISTS ALOM_SCHEMA (
    SCHEMAID bigint PRIMARY KEY,
    OBJECTTYPEID bigint NOT NULL,
    FIELDNAME text NOT NULL,
    ISSEARCHFIELD boolean NOT NULL DEFAULT TRUE,
    UNIQUE (OBJECTTYPEID, FIELDNAME));

-- The searchable-file alerts are the object manager's SEARCHABLE_FILE_ALERT entity (table alent_searchable_file_alert,
-- text columns as its data model has them), which 005 reads; the file store adds rows without a key.
CREATE SEQUENCE IF NOT EXISTS ALENT_SEARCHABLE_FILE_ALERT_SEQ;
CREATE TABLE IF NOT EXISTS ALENT_SEARCHABLE_FILE_ALERT (SEARCHABLE_FILE_ALERTID bigint PRIMARY KEY);
ALTER TABLE ALENT_SEARCHABLE_FILE_ALERT ALTER COLUMN SEARCHABLE_FILE_ALERTID SET DEFAULT nextval('ALENT_SEARCHABLE_FILE_ALERT_SEQ');
ALTER TABLE ALENT_SEARCHABLE_FILE_ALERT
    ADD COLUMN IF NOT EXISTS FILEID text,
    ADD COLUMN IF NOT EXISTS OBJECTID text,
    ADD COLUMN IF NOT EXISTS OBJECTTYPE text,
    ADD COLUMN IF NOT EXISTS OBJECTNAME text,
    ADD COLUMN IF NOT EXISTS STATUS text,
    ADD COLUMN IF NOT EXISTS SCHEMAID text,
    ADD COLUMN IF NOT EXISTS FIELDNAME text,
    ADD COLUMN IF NOT EXISTS FILENAME text,
    ADD COLUMN IF NOT EXISTS ONMEDIASERVER text,
    ADD COLUMN IF NOT EXISTS MEDIASERVERURL text;

COMMENT ON TABLE ALFS_DURABLELOG IS 'Welbeza.DataAccessLayer Schema.sql 1';
