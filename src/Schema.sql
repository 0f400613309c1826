-- The tables of Alnolin.DMS.Core (T-SQL).
CREATE TABLE DMS_Dokument (
	ID numeric(18,0) IDENTITY(1,1) PRIMARY KEY,
	Documentname nvarchar(255),
	Comment nvarchar(max),
	MimeType nvarchar(255),
	HatLogo bit,
	HatAdresse bit,
	HatKopf bit,
	Signiert tinyint,
	Kennzeichen uniqueidentifier,
	Komprimierungstyp nvarchar(50),
	Username nvarchar(255),
	Updatedatum datetime,
	Content varbinary(max)
);
CREATE TABLE DMS_Relationen (
	Relation nvarchar(50) PRIMARY KEY,
	Tabelle nvarchar(128)
);
CREATE TABLE DMS_Relation (
	ID numeric(18,0) IDENTITY(1,1) PRIMARY KEY,
	Dokument numeric(18,0),
	Relation nvarchar(50),
	Pointer numeric(18,0),
	Bezeichnung nvarchar(255),
	Beschreibung nvarchar(max),
	Autor nvarchar(255),
	Erstellt datetime,
	Updatedatum datetime,
	GelesenAm datetime,
	Dokumenttyp int,
	Kennzeichen uniqueidentifier
);
CREATE TABLE DMS_Schlagwort (
	ID numeric(18,0) IDENTITY(1,1) PRIMARY KEY,
	Schlagwort nvarchar(50)
);
CREATE TABLE ExtranetMenue (
	ID numeric(18,0) IDENTITY(1,1) PRIMARY KEY,
	Extranet numeric(18,0),
	Menue numeric(18,0)
);
INSERT INTO DMS_Relationen (Relation, Tabelle) VALUES ('Schlagwort', 'DMS_Schlagwort');
INSERT INTO DMS_Relationen (Relation, Tabelle) VALUES ('DOKMENUE', 'ExtranetMenue');
