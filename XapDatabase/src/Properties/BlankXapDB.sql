-- Schema of the blank local database (Properties.Files.BlankXapDB) that XapDBSqliteAdapter
-- writes out as XapDB on first use. Its tables and columns are the store model of
-- src/Sqlite/XapSqliteDB.ssdl. Rebuild the embedded file after a change:
--   rm -f BlankXapDB.db && sqlite3 BlankXapDB.db < BlankXapDB.sql
PRAGMA page_size = 1024;

CREATE TABLE sites (
    id integer PRIMARY KEY AUTOINCREMENT NOT NULL,
    name nvarchar NOT NULL,
    phonenum nvarchar,
    serialnum int,
    loggerfamily nvarchar NOT NULL
);

CREATE TABLE loggingfunctions (
    id integer PRIMARY KEY AUTOINCREMENT NOT NULL,
    datatype tinyint NOT NULL,
    units smallint NOT NULL,
    channelindex nvarchar NOT NULL,
    site_id integer NOT NULL REFERENCES sites (id) ON DELETE CASCADE,
    readingstype tinyint NOT NULL
);
CREATE INDEX IX_loggingfunctions_site_id ON loggingfunctions (site_id);

CREATE TABLE data (
    value real,
    timestamp datetime NOT NULL,
    loggingfunction_id integer NOT NULL REFERENCES loggingfunctions (id) ON DELETE CASCADE,
    PRIMARY KEY (loggingfunction_id, timestamp)
);

CREATE TABLE alarms (
    id integer PRIMARY KEY AUTOINCREMENT NOT NULL,
    timestamp datetime NOT NULL,
    description nvarchar NOT NULL,
    site_id integer NOT NULL REFERENCES sites (id) ON DELETE CASCADE
);
CREATE INDEX IX_alarms_site_id ON alarms (site_id);

CREATE TABLE dataviews (
    id integer PRIMARY KEY AUTOINCREMENT NOT NULL,
    title nvarchar,
    datastart datetime NOT NULL,
    dataend datetime NOT NULL,
    timestamp datetime NOT NULL,
    viewtype smallint NOT NULL,
    resolvefromnow bit NOT NULL
);

-- Many-to-many link of a data view and the logging functions it shows.
CREATE TABLE saveddataview (
    dataview_id integer NOT NULL REFERENCES dataviews (id) ON DELETE CASCADE,
    loggingfunction_id integer NOT NULL REFERENCES loggingfunctions (id) ON DELETE CASCADE,
    PRIMARY KEY (dataview_id, loggingfunction_id)
);

CREATE TABLE metadatas (
    EntryName nvarchar PRIMARY KEY NOT NULL,
    Value nvarchar NOT NULL
);
INSERT INTO metadatas (EntryName, Value) VALUES ('version', '1.0');
