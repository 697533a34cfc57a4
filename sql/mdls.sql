-- Database MDLS of a MADL server: one row per catalogue database, named by its DatabaseCode.
CREATE TABLE CMC_DATABASE (
    DatabaseCode nvarchar(100) NOT NULL PRIMARY KEY,
    DatabaseTitle nvarchar(200) NOT NULL DEFAULT '',
    DatabaseType nvarchar(100) NOT NULL DEFAULT '',
    DatabaseDescription nvarchar(1000) NOT NULL DEFAULT '',
    DatabaseOpen bit NOT NULL DEFAULT 1
);
