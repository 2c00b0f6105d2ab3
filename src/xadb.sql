-- The register of installed add-ons, created by XADB when its file is new.
CREATE TABLE GeneralAppInfo (uniqID TEXT, majorVer INTEGER, minorVer INTEGER, build INTEGER, revision INTEGER, installDate DATETIME, Type INTEGER, activation TEXT, addOn TEXT, moduleID TEXT, moduleVer TEXT, sccheck BOOLEAN);
CREATE TABLE entitlement (ID TEXT PRIMARY KEY, expiryDate DATETIME, lastUpdateDate DATETIME, checkDate BOOLEAN, trial BOOLEAN);
CREATE TABLE InstallHistory (uniqID TEXT, installDate DATETIME);
CREATE TABLE AppLang (uniqID TEXT, langID TEXT, description TEXT, information TEXT);
CREATE TABLE CompanyAppInfo (companyID TEXT, uniqID TEXT, majorVer INTEGER, minorVer INTEGER, build INTEGER, revision INTEGER, lastInstallDate DATETIME);
CREATE TABLE GroupInfo (sequence INTEGER PRIMARY KEY AUTOINCREMENT, uniqID TEXT, section TEXT, menuID TEXT, parentID TEXT, parentAccpacID TEXT, file TEXT, programType TEXT, icon TEXT, iconold TEXT, rsc TEXT, objID TEXT, generatedID TEXT);
CREATE TABLE GroupLang (sequence INTEGER, langID TEXT, uniqID TEXT, description TEXT);
CREATE TABLE HideIcon (uniqID TEXT, iconID TEXT, UNIQUE (uniqID, iconID));
CREATE TABLE MenuIDMap (uniqID TEXT, menuID TEXT, groupID TEXT);
CREATE TABLE Roto (uniqID TEXT, rotoID TEXT, type TEXT, objName TEXT, isSubClass BOOLEAN, subClassViewID TEXT);
CREATE TABLE Resource (uniqID TEXT, rscID TEXT, langID TEXT, description TEXT);
CREATE TABLE FileInfo (uniqID TEXT, majorVer INTEGER, minorVer INTEGER, build INTEGER, revision INTEGER, fileLoc TEXT);
CREATE TABLE ReportInfo (uniqID TEXT, content TEXT);
