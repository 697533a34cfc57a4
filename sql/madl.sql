-- Site database schema of CalvaZa.Madl: the tables and columns that the library reads and writes.
CREATE TABLE MADL_Regist (
    ID int IDENTITY(1,1) PRIMARY KEY,
    ServerAlias nvarchar(100) NOT NULL DEFAULT '',
    ServerName nvarchar(100) NOT NULL DEFAULT '',
    Account nvarchar(100) NOT NULL DEFAULT '',
    Password nvarchar(100) NOT NULL DEFAULT '',
    ValidateMode int NOT NULL DEFAULT 0
);
CREATE TABLE MADL_Acl (
    ID int IDENTITY(1,1) PRIMARY KEY,
    ServerID int NOT NULL DEFAULT 0,
    DatabaseCode nvarchar(100) NOT NULL DEFAULT '',
    PrivilegeGroupID int NOT NULL DEFAULT 0,
    MaxDownloadPerDay int NOT NULL DEFAULT 0,
    MaxDownloadPerHour int NOT NULL DEFAULT 0,
    GK int NOT NULL DEFAULT 0,
    NB int NOT NULL DEFAULT 0,
    MM int NOT NULL DEFAULT 0,
    JiM int NOT NULL DEFAULT 0,
    JM int NOT NULL DEFAULT 0
);
CREATE TABLE MADL_Log_Download (
    ID int IDENTITY(1,1) PRIMARY KEY,
    ServerID int NOT NULL,
    DatabaseCode nvarchar(100) NOT NULL,
    UserID int NOT NULL,
    RecTitle nvarchar(500) NOT NULL,
    ClientIp nvarchar(50) NOT NULL,
    ClientIp_B nvarchar(50) NOT NULL,
    ClientIp_C nvarchar(50) NOT NULL,
    [Time] datetime NOT NULL,
    Mdoi nvarchar(200) NOT NULL
);
CREATE TABLE MADL_Log_Query (
    ID int IDENTITY(1,1) PRIMARY KEY,
    ServerID int NOT NULL,
    DatabaseCode nvarchar(100) NOT NULL,
    UserID int NOT NULL,
    QueryWord nvarchar(500) NOT NULL,
    ClientIp nvarchar(50) NOT NULL,
    ClientIp_B nvarchar(50) NOT NULL,
    ClientIp_C nvarchar(50) NOT NULL,
    [Time] datetime NOT NULL
);
CREATE TABLE MADL_Log_View (
    ID int IDENTITY(1,1) PRIMARY KEY,
    ServerID int NOT NULL,
    DatabaseCode nvarchar(100) NOT NULL,
    UserID int NOT NULL,
    RecTitle nvarchar(500) NOT NULL,
    ClientIp nvarchar(50) NOT NULL,
    ClientIp_B nvarchar(50) NOT NULL,
    ClientIp_C nvarchar(50) NOT NULL,
    [Time] datetime NOT NULL,
    Mdoi nvarchar(200) NOT NULL
);
CREATE TABLE MADL_Publish_Field (
    ID int IDENTITY(1,1) PRIMARY KEY,
    ProfileID int NOT NULL DEFAULT 0,
    FieldTitle nvarchar(100) NOT NULL DEFAULT '',
    PublishType int NOT NULL DEFAULT 0,
    FieldIndex int NOT NULL DEFAULT 0
);
CREATE TABLE MADL_Publish_Profile (
    ID int IDENTITY(1,1) PRIMARY KEY,
    ServerID int NOT NULL DEFAULT 0,
    DatabaseCode nvarchar(100) NOT NULL DEFAULT '',
    TempletID int NOT NULL DEFAULT 0,
    SortIndex int NOT NULL DEFAULT 0,
    ExtreInfo ntext NOT NULL DEFAULT ''
);
CREATE TABLE MADL_Publish_Templet (
    ID int IDENTITY(1,1) PRIMARY KEY,
    Title nvarchar(200) NOT NULL DEFAULT '',
    Description nvarchar(1000) NOT NULL DEFAULT '',
    PubPage nvarchar(200) NOT NULL DEFAULT '',
    Thumb image NULL
);
