-- A catalogue database of a MADL server (the database is named by its DatabaseCode). A
-- multi-valued field n keeps its values in a table of its own:
--   CREATE TABLE MDLS_MultiValue_<n> (MID int NOT NULL, Value nvarchar(400) NOT NULL);
CREATE TABLE MDLS_Literature_Metadata (
    SYSID int IDENTITY(1,1) PRIMARY KEY
);
CREATE TABLE MDLS_Literature_File (
    SYS_FileSize bigint NOT NULL DEFAULT 0
);
CREATE TABLE MDLS_Database_Metadata (
    ID int IDENTITY(1,1) PRIMARY KEY,
    Title nvarchar(200) NOT NULL DEFAULT '',
    Creator nvarchar(200) NOT NULL DEFAULT '',
    Subject nvarchar(200) NOT NULL DEFAULT '',
    Description nvarchar(1000) NOT NULL DEFAULT ''
);
CREATE TABLE MDLS_Database_Structure (
    SYSID int IDENTITY(1,1) PRIMARY KEY,
    Element nvarchar(100) NOT NULL DEFAULT '',
    Element1 nvarchar(100) NOT NULL DEFAULT '',
    Element2 nvarchar(100) NOT NULL DEFAULT '',
    Qualifier nvarchar(100) NOT NULL DEFAULT '',
    Scheme nvarchar(100) NOT NULL DEFAULT '',
    Lang nvarchar(20) NOT NULL DEFAULT '',
    Field nvarchar(100) NOT NULL DEFAULT '',
    Caption nvarchar(100) NOT NULL DEFAULT '',
    DataType int NOT NULL DEFAULT 0,
    DataLength int NOT NULL DEFAULT 0,
    IndexType int NOT NULL DEFAULT 0,
    DefaultValue nvarchar(400) NOT NULL DEFAULT '',
    OptionalValue nvarchar(400) NOT NULL DEFAULT '',
    TextType int NOT NULL DEFAULT 0,
    NullEnable bit NOT NULL DEFAULT 1,
    Required bit NOT NULL DEFAULT 0,
    SortNumber int NOT NULL DEFAULT 0
);
CREATE TABLE MDLS_Database_CLS_Profile (
    SYSID int IDENTITY(1,1) PRIMARY KEY,
    CLS_Name nvarchar(200) NOT NULL DEFAULT '',
    CLS_Type tinyint NOT NULL DEFAULT 0,
    CLS_Expression nvarchar(400) NOT NULL DEFAULT '',
    CLS_AheadMatch bit NOT NULL DEFAULT 1
);
