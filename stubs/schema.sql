-- Tables of the outside folder/database library (stand-in, see README): the analysis folder row
-- and the RM_ tables that AnalysisBll.GetActiveCTIdDocument reads. Safe to apply twice.
CREATE TABLE IF NOT EXISTS rm_documenttype (iddocumenttype bigserial PRIMARY KEY, code varchar(50) NOT NULL UNIQUE);
CREATE TABLE IF NOT EXISTS rm_documentstatetype (iddocumentstatetype bigserial PRIMARY KEY, code varchar(50) NOT NULL UNIQUE);
CREATE TABLE IF NOT EXISTS rm_document (
    iddocument bigserial PRIMARY KEY,
    iddocumenttype bigint NOT NULL REFERENCES rm_documenttype,
    iddocumentstatetype bigint NOT NULL REFERENCES rm_documentstatetype);
CREATE TABLE IF NOT EXISTS rm_docinfolder (
    idfolder bigint NOT NULL,
    iddocument bigint NOT NULL REFERENCES rm_document,
    PRIMARY KEY (idfolder, iddocument));
CREATE TABLE IF NOT EXISTS mimemexanalysisfolder (
    idfolder bigserial PRIMARY KEY,
    analysisprocess varchar(20),
    idpartner bigint,
    gccid bigint,
    isgcc char(1),
    relatedctfolderid bigint,
    modifiedbyid bigint,
    modifiedby varchar(100));
