-- SQL Server database of the XapDBEntities connection string (XapDBAdapter, Xap without -sqlite).
-- Its tables, keys and relations are the store model of src/XapDB.ssdl. Create it with:
--   sqlcmd -S .\SQLEXPRESS -E -i XapDB.sql
CREATE DATABASE XapDB;
GO
USE XapDB;
GO

CREATE TABLE sites (
    id bigint IDENTITY PRIMARY KEY,
    name nvarchar(max) NOT NULL,
    phonenum nvarchar(max),
    serialnum int,
    loggerfamily nvarchar(max) NOT NULL
);

CREATE TABLE loggingfunctions (
    id bigint IDENTITY PRIMARY KEY,
    datatype tinyint NOT NULL,
    units smallint NOT NULL,
    channelindex nvarchar(max) NOT NULL,
    site_id bigint NOT NULL REFERENCES sites (id) ON DELETE CASCADE,
    readingstype tinyint NOT NULL
);

CREATE TABLE data (
    value float,
    timestamp datetime NOT NULL,
    loggingfunction_id bigint NOT NULL REFERENCES loggingfunctions (id) ON DELETE CASCADE,
    PRIMARY KEY (loggingfunction_id, timestamp)
);

CREATE TABLE alarms (
    id bigint IDENTITY PRIMARY KEY,
    timestamp datetime NOT NULL,
    description nvarchar(max) NOT NULL,
    site_id bigint NOT NULL REFERENCES sites (id) ON DELETE CASCADE
);

CREATE TABLE dataviews (
    id bigint IDENTITY PRIMARY KEY,
    title nvarchar(max),
    datastart datetime NOT NULL,
    dataend datetime NOT NULL,
    timestamp datetime NOT NULL,
    viewtype smallint NOT NULL,
    resolvefromnow bit NOT NULL
);

-- Many-to-many link of a data view and the logging functions it shows.
CREATE TABLE saveddataview (
    dataview_id bigint NOT NULL REFERENCES dataviews (id) ON DELETE CASCADE,
    loggingfunction_id bigint NOT NULL REFERENCES loggingfunctions (id) ON DELETE CASCADE,
    PRIMARY KEY (dataview_id, loggingfunction_id)
);

CREATE TABLE metadatas (
    EntryName nvarchar(255) NOT NULL,
    Value nvarchar(255) NOT NULL,
    PRIMARY KEY (EntryName, Value)
);
INSERT INTO metadatas (EntryName, Value) VALUES ('version', '1.0');
