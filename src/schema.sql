-- Tables of the own code: the credit analysis (CaEntities), the users and stored files of the common
-- services, the questionnaires (Dotazniky) and the credit tool's facts. Safe to apply twice.
CREATE TABLE IF NOT EXISTS header (
    idheader bigserial PRIMARY KEY,
    folderid bigint NOT NULL,
    documentid bigint,
    analysistype numeric NOT NULL DEFAULT 0,
    isactive boolean,
    finalresultcode varchar(20),
    recommendations text,
    managementnote text,
    createdby varchar(100), createdbyid bigint NOT NULL, modifiedby varchar(100), modifiedbyid bigint);

CREATE TABLE IF NOT EXISTS characteristic (
    idcharacteristic bigserial PRIMARY KEY,
    idheader bigint NOT NULL REFERENCES header,
    dummy varchar(1),
    limitgcc numeric, limitclient numeric,
    pregrading varchar(20), rating varchar(20), pregradingse varchar(20), ratingse varchar(20), ratingmodel varchar(20),
    businesshistory numeric, plsover30y numeric, plsover30actual numeric, indebtedness numeric,
    liquidityy numeric, liquidityy1 numeric, loanmaturity numeric, collateralwcv numeric,
    financialreportdate varchar(50), financialreportdatey varchar(50), financialreportdatey1 varchar(50),
    createdby varchar(100), createdbyid bigint NOT NULL, modifiedby varchar(100), modifiedbyid bigint);

CREATE TABLE IF NOT EXISTS cutoff (
    idcutoff bigserial PRIMARY KEY,
    idheader bigint NOT NULL REFERENCES header,
    dummy varchar(1),
    gccconsolidationct text, gccmemberct text, crunegativect text, crunegativenotect text,
    tradefinancect text, clientstartupct text, financingrequestct text,
    regionalfc boolean, regionalfcnote text, equipment boolean, equipmentnote text,
    activityfacility boolean, activityfacilitynote text,
    createdby varchar(100), createdbyid bigint NOT NULL, modifiedby varchar(100), modifiedbyid bigint);

CREATE TABLE IF NOT EXISTS redflag (
    idredflags bigserial PRIMARY KEY,
    idheader bigint NOT NULL REFERENCES header,
    dummy varchar(1),
    changehqct text, changehqnotect text, changepersonct text, changepersonnotect text,
    changemanagementct text, changemanagementnotect text, moregccmembersct text, moregccmembersnotect text,
    repaymentloansct text, repaymentloansnotect text, creditsalesct text, creditsalesnotect text,
    createdby varchar(100), createdbyid bigint NOT NULL, modifiedby varchar(100), modifiedbyid bigint);

CREATE TABLE IF NOT EXISTS summary (
    idsummary bigserial PRIMARY KEY,
    idheader bigint NOT NULL REFERENCES header,
    dummy varchar(1),
    createdby varchar(100), createdbyid bigint NOT NULL, modifiedby varchar(100), modifiedbyid bigint);

CREATE TABLE IF NOT EXISTS shorttermcashflow (
    idshorttermcashflow bigserial PRIMARY KEY,
    idheader bigint NOT NULL REFERENCES header,
    currencycode varchar(10), unitcode varchar(10), notes text,
    createdby varchar(100), createdbyid bigint NOT NULL, modifiedby varchar(100), modifiedbyid bigint);

CREATE TABLE IF NOT EXISTS longtermcashflow (
    idlongtermcashflow bigserial PRIMARY KEY,
    idheader bigint NOT NULL REFERENCES header,
    fileid bigint, filename varchar(260), filesize bigint, isactive boolean,
    createdby varchar(100), createdbyid bigint NOT NULL, modifiedby varchar(100), modifiedbyid bigint);

CREATE TABLE IF NOT EXISTS users (iduser serial PRIMARY KEY, name varchar(100) NOT NULL);

CREATE TABLE IF NOT EXISTS storedfile (
    idfile serial PRIMARY KEY, name varchar(260), size int NOT NULL, contenttype varchar(100), content bytea NOT NULL);

CREATE TABLE IF NOT EXISTS templatequestion (
    idtemplatequestion bigserial PRIMARY KEY,
    type varchar(50) NOT NULL, code varchar(50) NOT NULL,
    ismandatory boolean NOT NULL DEFAULT false, ismandatorycomment boolean,
    UNIQUE (type, code));

CREATE TABLE IF NOT EXISTS templateanswer (
    idtemplateanswer bigserial PRIMARY KEY,
    idtemplatequestion bigint NOT NULL REFERENCES templatequestion,
    code varchar(50) NOT NULL, name text, valuation numeric,
    UNIQUE (idtemplatequestion, code));

CREATE TABLE IF NOT EXISTS questionnaire (
    idquestionnaire bigserial PRIMARY KEY, iddocument bigint NOT NULL, type varchar(50) NOT NULL, note text);

CREATE TABLE IF NOT EXISTS question (
    idquestion bigserial PRIMARY KEY,
    idquestionnaire bigint NOT NULL REFERENCES questionnaire,
    idtemplatequestion bigint REFERENCES templatequestion,
    code varchar(50), isirrelevant boolean NOT NULL DEFAULT false);

CREATE TABLE IF NOT EXISTS answer (
    idanswer bigserial PRIMARY KEY,
    idquestion bigint NOT NULL REFERENCES question,
    name text, valuation numeric, commentvalue text);

CREATE TABLE IF NOT EXISTS basicinfo (idbasicinfo bigserial PRIMARY KEY, iddocument bigint NOT NULL, isgcc boolean, gcc bigint);

CREATE TABLE IF NOT EXISTS zadzakvyr (idzadzakvyr bigserial PRIMARY KEY, iddocument bigint NOT NULL, zakazovavyroba varchar(1));

CREATE TABLE IF NOT EXISTS ucetnidata (
    iducetnidata bigserial PRIMARY KEY, idpartner bigint NOT NULL, kind varchar(1) NOT NULL, year int NOT NULL,
    mimemexseasonfrom timestamp, mimemexseasonto timestamp);
