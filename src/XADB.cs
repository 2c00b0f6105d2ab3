/*
 * Keeps a password-keyed SQLite register of installed add-ons. AddApp spreads one manifest across
 * the app, language, entitlement, history, menu-group, object, resource, file and report tables,
 * and RemoveApp deletes most of those rows again by the app's unique ID. The writer methods read
 * the rows of every installed app back out and pass them to the GrpFile, RotoFile, SecRscFile and
 * RptIniFile objects they are given. The entitlement checks compare stored expiry dates with
 * today. All methods share one open connection and at most one transaction, opened by
 * BeginTransaction and ended by CommitTransaction, RollbackTransaction or Dispose.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using System.Data.SQLite;
using System.IO;
using System.Diagnostics;
using System.Windows.Forms;

namespace Sage.XA
{
	/// <summary>
	/// Local SQLite register of installed add-ons for one company. A caller-driven transaction, if
	/// one is open, wraps the calls; AddApp and RemoveApp log an error and rethrow it, so that the
	/// caller's transaction can roll back.
	/// </summary>
	internal class XADB
	{
		// constant
		const string DB_NAME = "xadb";
		/// <summary>
		/// Separator for list-valued columns; the encoders put it after every element, so two
		/// elements "A" and "B" are stored as "A;B;".
		/// </summary>
		const char DELIM = ';';
		/// <summary>
		/// Values stored in GeneralAppInfo.Type: 1 when the manifest type equals
		/// Manifest.APPTYPE_XAAPP, 2 for any other type.
		/// </summary>
		const int APPTYPE_XAAPP = 1;
		const int APPTYPE_MODULE = 2;
		/// <summary>
		/// Entitlement ID that CheckDevLicense looks up through CheckApp.
		/// </summary>
		const string devModeUid = "3f4c0272-e831-4786-a9ed-ad11d01f34b8";
		/// <summary>
		/// AddApp adds this to the current time and stores only the date part as a test app's
		/// expiry.
		/// </summary>
		const int TESTAPP_EXPIRY = 3;  // 3 days validity

		/// <summary>
		/// The single connection every method uses; Dispose sets it to null, so no other method can
		/// be used after Dispose.
		/// </summary>
		SQLiteConnection cons;
		/// <summary>
		/// Null whenever no transaction is open; Begin, Commit, Rollback and Dispose keep at most
		/// one open at a time.
		/// </summary>
		SQLiteTransaction transaction;
		/// <summary>
		/// Used only as the companyID of the CompanyAppInfo rows that AddApp writes.
		/// </summary>
		string orgId;

		/// <summary>
		/// Constructor with database path
		/// </summary>
		/// <param name="path"></param>
		public XADB(string path, string orgId)
		{
			try
			{
                cons = new SQLiteConnection();
                String strPath = Path.Combine(path, DB_NAME).Replace("\\\\", "\\\\\\\\");
                cons.ConnectionString = string.Format("Data Source={0}; Version=3", strPath);
                // The key is set before Open because System.Data.SQLite applies it when the
                // connection opens, so the file is read and written encrypted with it.
                cons.SetPassword(XadbKey.KEY);
				Trace.TraceInformation("XADB: Opening file - {0}", cons.ConnectionString);
				// A new register gets its tables, written through the same keyed connection.
				bool isNew = !File.Exists(Path.Combine(path, DB_NAME));
				cons.Open();
				if (isNew)
				{
					SQLiteCommand cmd = cons.CreateCommand();
					// The schema script from the project resources runs as one command, and only
					// for a new file, so an existing register keeps its rows.
					cmd.CommandText = Properties.Resources.xadb;
					cmd.ExecuteNonQuery();
					cmd.Dispose();
				}
			}
			catch (Exception ex)
			{
				Trace.TraceError("Error opening DB {0} - {1}", path, ex.Message);
				// The exception is rethrown after logging. orgId is then never set, and the caller
				// gets no usable object.
				throw ex;
			}
			this.orgId = orgId;
		}

		public void Dispose()
		{
			// Any work still inside an uncommitted transaction is rolled back, not committed,
			// before the connection closes.
			if (transaction != null)
			{
				transaction.Rollback();
				transaction = null;
			}
			if (cons != null)
			{
				cons.Close();
				cons = null;
			}
		}

		public void BeginTransaction()
		{
			// A second call while a transaction is open does nothing, so nested Begin calls share
			// the outer transaction, and the first Commit or Rollback ends it.
			if (transaction == null)
			{
				transaction = cons.BeginTransaction();
			}
		}

		public void CommitTransaction()
		{
			// Without an open transaction this is a no-op. Statements run outside a transaction
			// are already written.
			if (transaction != null)
			{
				transaction.Commit();
				transaction = null;
			}
		}

		public void RollbackTransaction()
		{
			if (transaction != null)
			{
				transaction.Rollback();
				transaction = null;
			}
		}


		/// <summary>
		/// Add new app and module information to the XADB
		/// </summary>
		/// <param name="manifest">Manifest of the XA app</param>
		public void AddApp(Manifest manifest, List<string> fileList, string strPath, bool isTrial, bool isTestApp)
		{
			// The writes go in this order: app row, entitlement, install history, language texts,
			// company row, groups with their languages and hidden icons, menu-ID map, objects,
			// resources, files and report. Any failure is logged and rethrown so the caller can
			// roll back. The group section must run before the menu-map and object sections,
			// because it adds generated entries to the lists they write.
			string sqlstmt = "";

			int affectedRows = 0;
			
			// Add or update the app/module entry
			SQLiteCommand cmd = cons.CreateCommand();

			try
			{
				// check if this app already exists
				sqlstmt = "SELECT count(*) FROM GeneralAppInfo WHERE uniqID=@UID";
				cmd.CommandText = sqlstmt;
				cmd.Parameters.AddWithValue("@UID", manifest.UniqID);
				
				// An existing GeneralAppInfo row is left as it is, so a reinstall keeps the first
				// install date and the version already stored there.
				int count = Convert.ToInt32(cmd.ExecuteScalar());
				if (count == 0)
				{
					// if not exists, add new record
					sqlstmt = "INSERT INTO GeneralAppInfo (uniqID, majorVer, minorVer, build, revision, installDate, Type, activation, addOn, moduleID, moduleVer, sccheck) VALUES";
					sqlstmt += "(@UID, @majorVer, @minorVer, @build, @revision, date('now'), @Type, @activation, @addOn, @moduleID, @moduleVer, @sccheck)";
					cmd = cons.CreateCommand();
					cmd.CommandText = sqlstmt;
					cmd.Parameters.AddWithValue("@UID", manifest.UniqID);
					cmd.Parameters.AddWithValue("@majorVer", manifest.MajorVer);
					cmd.Parameters.AddWithValue("@minorVer", manifest.MinorVer);
					cmd.Parameters.AddWithValue("@build", manifest.Build);
					cmd.Parameters.AddWithValue("@revision", manifest.Revision);
					// Any manifest type other than Manifest.APPTYPE_XAAPP is stored as a module
					// (2).
					cmd.Parameters.AddWithValue("@Type", manifest.AppType == Manifest.APPTYPE_XAAPP ? APPTYPE_XAAPP : APPTYPE_MODULE);
					cmd.Parameters.AddWithValue("@activation", manifest.Activation);
					// The requirement list is flattened to text with DELIM after each entry; an
					// empty or null list gives "".
					cmd.Parameters.AddWithValue("@addOn", EncodeAppRequirements(manifest.AddOn));
					cmd.Parameters.AddWithValue("@moduleID", manifest.ModuleID);
					cmd.Parameters.AddWithValue("@moduleVer", manifest.ModuleVer);
					cmd.Parameters.AddWithValue("@sccheck", manifest.ScCheck);

					cmd.ExecuteNonQuery();
					cmd.Dispose();
				}

				// Entitlement
				DateTime tExpiryDate = DateTime.MinValue;
				
				// Test apps expire TESTAPP_EXPIRY days from now. Trials expire on the date
				// GetTrialExpiry gives, which counts from the first recorded install. For a first
				// trial install with Trial = 30 there is no history row yet, so the expiry is
				// today + 30. A reinstall ten days later still gets that same date.
				if (isTrial || isTestApp)
				{
					// if this is a trial install, add/update entitlement with trial type
					if(isTestApp)
						tExpiryDate = DateTime.Now.AddDays(TESTAPP_EXPIRY);
					else
						tExpiryDate = GetTrialExpiry(manifest);

					// INSERT OR REPLACE overwrites an earlier entitlement for the same ID.
					// checkDate 1 makes the row visible to GetExpiry, and trial 1 keeps it out of
					// CheckApp. RemoveApp deletes trial rows.
					sqlstmt = "INSERT OR REPLACE INTO entitlement (ID, expiryDate, lastUpdateDate, checkDate, trial) VALUES";
					sqlstmt += "(@id, @expiryDate, date('now'), 1, 1)";
					cmd = cons.CreateCommand();
					cmd.CommandText = sqlstmt;
					cmd.Parameters.AddWithValue("@id", manifest.UniqID);
					// Only the date part is kept. When the manifest has no trial, GetTrialExpiry
					// returns DateTime.MinValue, and that is what gets stored.
					cmd.Parameters.AddWithValue("@expiryDate", tExpiryDate.Date);
					cmd.ExecuteNonQuery();
					cmd.Dispose();
				}
				else
				{
					// real app
					if (!manifest.LicenseCheck)	// no license manager, check if there is existing ent entry, otherwise add one
					{
						// Only apps without a license check get a row here, and an existing row is
						// never overwritten. For apps with a license check, AddApp writes no
						// entitlement row.
						sqlstmt = "SELECT count(*) FROM entitlement WHERE ID=@id";
						cmd = cons.CreateCommand();
						cmd.CommandText = sqlstmt;
						cmd.Parameters.AddWithValue("@id", manifest.UniqID);
						count = Convert.ToInt32(cmd.ExecuteScalar());

						if (count == 0)
						{
							sqlstmt = "INSERT INTO entitlement (ID, expiryDate, lastUpdateDate, checkDate, trial) VALUES";
							// Expiry is today and checkDate is 0. RemoveApp deletes rows with
							// checkDate 0, and GetExpiry does not see them.
							sqlstmt += "(@id, date('now'), date('now'), @checkDate, 0)";
							cmd = cons.CreateCommand();
							cmd.CommandText = sqlstmt;
							cmd.Parameters.AddWithValue("@id", manifest.UniqID);
							cmd.Parameters.AddWithValue("@checkDate", 0);
							cmd.ExecuteNonQuery();
							cmd.Dispose();
						}
					}
				}

				// Install history
				if (!isTestApp)
				{
					// Only the first install of an app is recorded, and test installs never are.
					// RemoveApp leaves this table alone, so a trial's clock keeps counting from
					// the first install across uninstall and reinstall.
					sqlstmt = "SELECT count(*) FROM InstallHistory WHERE uniqID=@uid";
					cmd = cons.CreateCommand();
					cmd.CommandText = sqlstmt;
					cmd.Parameters.AddWithValue("@uid", manifest.UniqID);
					count = Convert.ToInt32(cmd.ExecuteScalar());
					if (count == 0)
					{
						sqlstmt = "INSERT INTO InstallHistory (uniqID, installDate) VALUES";
						sqlstmt += "(@uid, date('now'))";
						cmd = cons.CreateCommand();
						cmd.CommandText = sqlstmt;
						cmd.Parameters.AddWithValue("@uid", manifest.UniqID);
						cmd.ExecuteNonQuery();
						cmd.Dispose();
					}
				}

				// Add all possible languages for this app
				foreach (LangDesc lang in manifest.AppNames.DescList)
				{
					sqlstmt = "INSERT INTO AppLang (uniqID, langID, description, information) VALUES";
					sqlstmt += "(@UID, @langID, @description, @information)";
					cmd = cons.CreateCommand();
					cmd.CommandText = sqlstmt;
					cmd.Parameters.AddWithValue("@UID", manifest.UniqID);
					cmd.Parameters.AddWithValue("@langID", lang.LangId);
					cmd.Parameters.AddWithValue("@description", lang.Description);

					// load the description file if any
					if (manifest.DescriptionFiles != null && manifest.DescriptionFiles.DescList.Count > 0)
					{
						// The description file for the language is loaded into a RichTextBox, and
						// its RTF text is stored as the information column. getAppDescription
						// reads that column back.
						RichTextBox richTextBox = new RichTextBox();
						// The file name for this language comes from the manifest and is taken
						// relative to strPath, the folder the add-on is installed from.
						richTextBox.LoadFile(Path.Combine(strPath, manifest.DescriptionFiles.GetDescription(lang.LangId)));
						cmd.Parameters.AddWithValue("@information", richTextBox.Rtf);
						richTextBox.Dispose();					
					}
					else
					{
						// Without description files, each language row still gets an empty
						// information value.
						cmd.Parameters.AddWithValue("@information", @"");
					}

					affectedRows = cmd.ExecuteNonQuery();
					cmd.Dispose();
				}


				// Company App information
				sqlstmt = "INSERT INTO CompanyAppInfo (companyID, uniqID, majorVer, minorVer, build, revision, lastInstallDate) VALUES";
				sqlstmt += "(@companyID, @UID, @majorVer, @minorVer, @build, @revision, date('now'))";
				// Each call adds a new CompanyAppInfo row for this company, with the version from
				// the manifest.
				cmd = cons.CreateCommand();
				cmd.CommandText = sqlstmt;
				cmd.Parameters.AddWithValue("@companyID", orgId);
				cmd.Parameters.AddWithValue("@UID", manifest.UniqID);
				cmd.Parameters.AddWithValue("@majorVer", manifest.MajorVer);
				cmd.Parameters.AddWithValue("@minorVer", manifest.MinorVer);
				cmd.Parameters.AddWithValue("@build", manifest.Build);
				cmd.Parameters.AddWithValue("@revision", manifest.Revision);

				affectedRows = cmd.ExecuteNonQuery();
				cmd.Dispose();

				// GROUPS
				// we need to map the menuID within the xa file to the generated menuID for the xa to be valid
				// keep a list of the menuID mapping temporarily until all the groups are added.
				// get Roto/Subclass info as well
				List<Roto> rotoList = manifest.getROTOSection();
				// maintain a list of all the menu IDs (to do menu ID mapping)
				List<MenuIDMap> menuIDMapList = new List<MenuIDMap>();

				// update the grp file with the rest of the info
				List<Grp> grpList = manifest.getGRPSection();
				// groupID is the generated menu ID written to the group file. objID is the
				// generated object ID that program items and their implicit object entries share.
				string groupID = "";
				string objID = "";
				bool itemHasProgram;
				long seqNum = 0;
				foreach (Grp g in grpList)
				{
					// Program-bearing entries are those of the AVB, RPT, EXE and OCX types. They
					// are stored in the item section under a generated object ID, whatever section
					// the manifest gave them.
					itemHasProgram = (g.ProgramType == Grp.TYPE_AVB || g.ProgramType == Grp.TYPE_RPT || g.ProgramType == Grp.TYPE_EXE || g.ProgramType == Grp.TYPE_OCX);

					// insert the sql stmt
					sqlstmt = "INSERT INTO GroupInfo (uniqID, section, menuID, parentID, parentAccpacID, file, programType, icon, iconold, rsc, objID, generatedID) VALUES";
					sqlstmt += "(@UID, @section, @menuID, @parentID, @parentAccpacID, @file, @programType, @icon, @iconold, @rsc, @objID, @generatedID)";
					cmd = cons.CreateCommand();
					cmd.CommandText = sqlstmt;

					// generate a new unique group ID (XA IDs)
					groupID = getNextGrpID();
					// A fresh object ID is drawn on every pass, but it is stored and used only for
					// program-bearing entries. Other entries keep the manifest's ObjId.
					objID = getNextRotoID();

					cmd.Parameters.AddWithValue("@UID", manifest.UniqID);
					cmd.Parameters.AddWithValue("@section", itemHasProgram ? Grp.SECTION_ITEM : g.Section);
					cmd.Parameters.AddWithValue("@menuID", g.MenuId);
					cmd.Parameters.AddWithValue("@parentID", g.ParentId);
					cmd.Parameters.AddWithValue("@parentAccpacID", g.ParentAccpacId);
					cmd.Parameters.AddWithValue("@file", g.File);
					cmd.Parameters.AddWithValue("@programType", g.ProgramType);
					cmd.Parameters.AddWithValue("@icon", g.Icon);
					cmd.Parameters.AddWithValue("@iconold", g.IconOld);
					cmd.Parameters.AddWithValue("@rsc", EncodeStringArray(g.SecRsc));
					cmd.Parameters.AddWithValue("@objID", itemHasProgram ? objID : g.ObjId);
					cmd.Parameters.AddWithValue("@generatedID", groupID);

					// insert roto for implicit viewid
					if (g.ProgramType == Grp.TYPE_AVB)
					{
						// Each program entry gets an implicit VIEW object entry keyed by its
						// generated objID. It is added to the manifest's object list and written
						// in the object section below.
						Roto roto = new Roto(objID, Roto.TYPE_VIEW, Roto.XAOBJ_AVB);
						rotoList.Add(roto);
					}
					else if (g.ProgramType == Grp.TYPE_RPT)
					{
						Roto roto = new Roto(objID, Roto.TYPE_VIEW, Roto.XAOBJ_RPT);
						rotoList.Add(roto);
					}
					else if (g.ProgramType == Grp.TYPE_EXE)
					{
						Roto roto = new Roto(objID, Roto.TYPE_VIEW, Roto.XAOBJ_EXE);
						rotoList.Add(roto);
					}
					else if (g.ProgramType == Grp.TYPE_OCX)
					{
						// An OCX entry becomes a COMOBJECT object entry whose object name is the
						// group's file.
						Roto roto = new Roto(objID, Roto.TYPE_COMOBJECT, g.File);
						rotoList.Add(roto);
					}

					// do the menu ID mapping
					if (g.Section == Grp.SECTION_MENU)
					{
						MenuIDMap map = new MenuIDMap();
						map.uniqID = manifest.UniqID;
						map.menuID = g.MenuId;
						map.groupID = groupID;
						menuIDMapList.Add(map);
					}

					affectedRows = cmd.ExecuteNonQuery();
					cmd.Dispose();

					// After a successful insert, the highest sequence in GroupInfo is taken as the
					// new row's sequence. When the insert changes a number of rows other than 1,
					// seqNum keeps the previous group's value.
					if (affectedRows == 1)
					{
						string sqlstmt2 = "";

						// get the lastest row id of the inserted group
						SQLiteCommand cmd2 = cons.CreateCommand();
						sqlstmt2 = "SELECT max(sequence) FROM GroupInfo";
						cmd2.CommandText = sqlstmt2;
						seqNum = Convert.ToInt64(cmd2.ExecuteScalar());
						cmd2.Dispose();
					}

					// then insert all the possible languages

					foreach (LangDesc lang in g.Descriptions.DescList)
					{
						sqlstmt = "INSERT INTO GroupLang (sequence, langID, uniqID, description) VALUES";
						sqlstmt += "(@sequence, @langID, @UID, @description)";
						cmd = cons.CreateCommand();
						cmd.CommandText = sqlstmt;
						// The language rows of the group are keyed by its sequence number.
						// GetDescription looks them up by that number.
						cmd.Parameters.AddWithValue("@sequence", seqNum);
						cmd.Parameters.AddWithValue("@langID", lang.LangId);
						cmd.Parameters.AddWithValue("@UID", manifest.UniqID);
						cmd.Parameters.AddWithValue("@description", lang.Description);
						affectedRows = cmd.ExecuteNonQuery();
						cmd.Dispose();
					}

					// insert all the list of icons to be hidden
					string[] hideIconList = g.Hide;
					
					if (hideIconList != null && hideIconList.Length > 0)
					{
						foreach (string s in hideIconList)
						{
							// OR IGNORE skips, without error, any row that would break a
							// constraint of HideIcon.
							sqlstmt = "INSERT OR IGNORE INTO HideIcon (uniqID, iconID) VALUES";
							sqlstmt += "(@UID, @iconid)";
							cmd = cons.CreateCommand();
							cmd.CommandText = sqlstmt;
							cmd.Parameters.AddWithValue("@UID", manifest.UniqID);
							cmd.Parameters.AddWithValue("@iconid", s);
							affectedRows = cmd.ExecuteNonQuery();
							cmd.Dispose();
						}
					}
				}
				
				// menu ID mapping
				foreach (MenuIDMap m in menuIDMapList)
				{
					// A group inserted with menu section ID "M1" and generated XA1100 gives the
					// row (app, "M1", "XA1100").
					sqlstmt = "INSERT INTO MenuIDMap (uniqID, menuID, groupID) VALUES";
					sqlstmt += "(@UID, @menuID, @groupID)";
					cmd = cons.CreateCommand();
					cmd.CommandText = sqlstmt;
					cmd.Parameters.AddWithValue("@UID", m.uniqID);
					cmd.Parameters.AddWithValue("@menuID", m.menuID);
					cmd.Parameters.AddWithValue("@groupID", m.groupID);
					affectedRows = cmd.ExecuteNonQuery();
					cmd.Dispose();
				}

				// ROTO Section

				foreach (Roto r in rotoList)
				{
					sqlstmt = "INSERT INTO Roto (uniqID, rotoID, type, objName, isSubClass, subClassViewID) VALUES";
					sqlstmt += "(@UID, @rotoID, @type, @objName, @isSubClass, @subClassViewID)";
					cmd = cons.CreateCommand();
					cmd.CommandText = sqlstmt;

					// generate a new unique group ID (XA IDs)
					groupID = getNextGrpID();

					cmd.Parameters.AddWithValue("@UID", manifest.UniqID);
					// Entries from the manifest keep their own object IDs. Implicit entries from
					// the group loop carry generated ones.
					cmd.Parameters.AddWithValue("@rotoID", r.RotoID);
					cmd.Parameters.AddWithValue("@type", r.Type);
					cmd.Parameters.AddWithValue("@objName", r.ObjName);
					cmd.Parameters.AddWithValue("@isSubClass", r.IsSubClass);
					cmd.Parameters.AddWithValue("@subClassViewID", r.SubClassViewID);

					affectedRows = cmd.ExecuteNonQuery();
					cmd.Dispose();
				}


				// RSC Section
				List<SecRsc> rscList = manifest.getRSCSection();
				// One Resource row per resource per language. SecRscWriteEntries later writes the
				// distinct ID and description pairs.
				foreach (SecRsc rsc in rscList)
				{
					foreach (LangDesc lang in rsc.Descs.DescList)
					{
						sqlstmt = "INSERT INTO Resource (uniqID, rscID, langID, description) VALUES";
						sqlstmt += "(@UID, @rscID, @langID, @description)";
						cmd = cons.CreateCommand();
						cmd.CommandText = sqlstmt;
						cmd.Parameters.AddWithValue("@UID", manifest.UniqID);
						cmd.Parameters.AddWithValue("@rscID", rsc.RscId);
						cmd.Parameters.AddWithValue("@langID", lang.LangId);
						cmd.Parameters.AddWithValue("@description", lang.Description);
						affectedRows = cmd.ExecuteNonQuery();
						cmd.Dispose();
					}
				}

				// File information
				foreach (String s in fileList)
				{
					// Every listed file path is stored with the app's version. DeleteFiles later
					// removes the files by these paths.
					sqlstmt = "INSERT INTO FileInfo (uniqID, majorVer, minorVer, build, revision, fileLoc) VALUES";
					sqlstmt += "(@UID, @majorVer, @minorVer, @build, @revision, @fileLoc)";
					cmd = cons.CreateCommand();
					cmd.CommandText = sqlstmt;
					cmd.Parameters.AddWithValue("@UID", manifest.UniqID);
					cmd.Parameters.AddWithValue("@majorVer", manifest.MajorVer);
					cmd.Parameters.AddWithValue("@minorVer", manifest.MinorVer);
					cmd.Parameters.AddWithValue("@build", manifest.Build);
					cmd.Parameters.AddWithValue("@revision", manifest.Revision);
					cmd.Parameters.AddWithValue("@fileLoc", s);

					affectedRows = cmd.ExecuteNonQuery();
					cmd.Dispose();
				}

				// Report Information
				string reportContent = "";
				
				// The report text is stored only when the manifest names a report file and that
				// file exists under strPath. A missing or empty file writes no row.
				if (!string.IsNullOrEmpty(manifest.ReportFile))
					if (File.Exists(Path.Combine(strPath, manifest.ReportFile)))
						reportContent = File.ReadAllText(Path.Combine(strPath, manifest.ReportFile));

				if (reportContent != "")
				{
					sqlstmt = "INSERT INTO ReportInfo (uniqID, content) VALUES";
					sqlstmt += "(@UID, @content)";
					cmd = cons.CreateCommand();
					cmd.CommandText = sqlstmt;
					cmd.Parameters.AddWithValue("@UID", manifest.UniqID);
					cmd.Parameters.AddWithValue("@content", reportContent);
					affectedRows = cmd.ExecuteNonQuery();
					cmd.Dispose();
				}

			}
			catch (Exception ex)
			{
				// Logged and rethrown, so the caller's open transaction can roll back every row
				// written so far.
				Trace.TraceError("XADB:AddApp:{0}", ex.Message);
				throw ex;
			}
			finally
			{
				// Disposes the command last assigned to cmd; earlier commands were disposed after
				// they executed.
				cmd.Dispose();
			}
		}


		/// <summary>
		/// Remove an XA App from XADB
		/// </summary>
		/// <param name="UID"></param>
		public void RemoveApp(String UID)
		{
			// Deletes the app's rows table by table on one reused command. InstallHistory is kept,
			// so the first-install date still drives GetTrialExpiry after a reinstall.
			String sqlstmt = "";
			SQLiteCommand cmd = cons.CreateCommand();
			try
			{

				// General app info
				sqlstmt = "DELETE FROM GeneralAppInfo WHERE uniqID=@UID";
				cmd.CommandText = sqlstmt;
				cmd.Parameters.AddWithValue("@UID", UID);
				cmd.ExecuteNonQuery();

				// Entitlement
				sqlstmt = "DELETE FROM entitlement WHERE ID=@UID AND (checkDate=0 OR trial=1)";  // we don't remove the ones with license manager
				// Only rows with checkDate 0 or trial 1 are removed, which covers the rows AddApp
				// writes. Rows with checkDate 1 and trial 0 stay.
				cmd.CommandText = sqlstmt;
				cmd.Parameters.AddWithValue("@UID", UID);
				cmd.ExecuteNonQuery();

				// Applang
				sqlstmt = "DELETE FROM AppLang WHERE uniqID=@UID";
				cmd.CommandText = sqlstmt;
				cmd.Parameters.AddWithValue("@UID", UID);
				cmd.ExecuteNonQuery();

				// CompanyApp
				sqlstmt = "DELETE FROM CompanyAppInfo WHERE uniqID=@UID";
				cmd.CommandText = sqlstmt;
				cmd.Parameters.AddWithValue("@UID", UID);
				cmd.ExecuteNonQuery();

				// GroupInfo
				sqlstmt = "DELETE FROM GroupInfo WHERE uniqID=@UID";
				cmd.CommandText = sqlstmt;
				cmd.Parameters.AddWithValue("@UID", UID);
				cmd.ExecuteNonQuery();

				// GroupLang
				sqlstmt = "DELETE FROM GroupLang WHERE uniqID=@UID";
				cmd.CommandText = sqlstmt;
				cmd.Parameters.AddWithValue("@UID", UID);
				cmd.ExecuteNonQuery();

				// HideIcon
				sqlstmt = "DELETE FROM HideIcon WHERE uniqID=@UID";
				cmd.CommandText = sqlstmt;
				cmd.Parameters.AddWithValue("@UID", UID);
				cmd.ExecuteNonQuery();

				// MenuIDMap
				sqlstmt = "DELETE FROM MenuIDMap WHERE uniqID=@UID";
				cmd.CommandText = sqlstmt;
				cmd.Parameters.AddWithValue("@UID", UID);
				cmd.ExecuteNonQuery();

				// Roto
				sqlstmt = "DELETE FROM Roto WHERE uniqID=@UID";
				cmd.CommandText = sqlstmt;
				cmd.Parameters.AddWithValue("@UID", UID);
				cmd.ExecuteNonQuery();

				// Resource
				sqlstmt = "DELETE FROM Resource WHERE uniqID=@UID";
				cmd.CommandText = sqlstmt;
				cmd.Parameters.AddWithValue("@UID", UID);
				cmd.ExecuteNonQuery();

				// FileInfo
				sqlstmt = "DELETE FROM FileInfo WHERE uniqID=@UID";
				cmd.CommandText = sqlstmt;
				cmd.Parameters.AddWithValue("@UID", UID);
				cmd.ExecuteNonQuery();

				// ReportInfo
				sqlstmt = "DELETE FROM ReportInfo WHERE uniqID=@UID";
				cmd.CommandText = sqlstmt;
				cmd.Parameters.AddWithValue("@UID", UID);
				cmd.ExecuteNonQuery();

			}
			catch (Exception ex)
			{
				Trace.TraceError("XADB:RemoveApp:{0}:{1}", UID, ex.Message);
				throw ex;
			}
			finally
			{
				cmd.Dispose();
			}
		}

		/// <summary>
		/// Get the next unique group ID
		/// </summary>
		/// <returns>XA ID in the format of XAGGGG where G is the digits generated by xaAppMgr</returns>
		private string getNextGrpID()
		{
			// The next ID is the highest generatedID in GroupInfo plus one, keeping the "XA"
			// prefix: XA1105 gives XA1106. The maximum is compared as text.
			string strNextGrpID;

			SQLiteCommand cmd = cons.CreateCommand();

			try
			{
				cmd.CommandText = "SELECT max(generatedID) FROM GroupInfo";

				Object o = cmd.ExecuteScalar();

				// max() over an empty table gives DBNull, whose ToString is "", so the first
				// generated group ID is XA1100.
				if (string.IsNullOrEmpty(o.ToString()))
				{
					// no result
					strNextGrpID = "XA1100";
				}
				else
				{
					// increment by 1
					strNextGrpID = "XA" + Convert.ToString(Convert.ToInt32(o.ToString().Substring(2)) + 1);
				}
			}
			catch (Exception ex)
			{
				Trace.TraceError("XADB: getNextGrpID - {0}", ex.Message);
				throw ex;
			}
			finally
			{
				cmd.Dispose();
			}

			return strNextGrpID;
		}



		/// <summary>
		/// Get the next unique roto ID
		/// </summary>
		/// <returns>XA ID in the format of XAGGGG where G is the digits generated by xaAppMgr</returns>
		private string getNextRotoID()
		{
			// Works like getNextGrpID, but on the objID column of GroupInfo, and the numbering
			// starts at XA5000.
			string sqlstmt = "";
			string strNextRotoID;

			SQLiteCommand cmd = cons.CreateCommand();

			try
			{
				sqlstmt = "SELECT max(objID) FROM GroupInfo";
				cmd.CommandText = sqlstmt;

				Object o = cmd.ExecuteScalar();

				// No objID in GroupInfo yet gives DBNull, so the first generated object ID is
				// XA5000.
				if (string.IsNullOrEmpty(o.ToString()))
				{
					// no result
					strNextRotoID = "XA5000";
				}
				else
				{
					// increment by 1
					strNextRotoID = "XA" + Convert.ToString(Convert.ToInt32(o.ToString().Substring(2)) + 1);
				}
			}
			catch (Exception ex)
			{
				Trace.TraceError("XADB: getNextRotoID = {0}", ex.Message);
				throw ex;
			}
			finally
			{
				cmd.Dispose();
			}

			return strNextRotoID;
		}

        /// <summary>
        /// Get the description from GroupLang with the specified seq and language id
        /// </summary>
        /// <param name="lSequence"></param>
        /// <param name="strLangID"></param>
		public string GetDescription(Int64 lSequence, string strLangID)
		{
			// Returns the group text stored by AddApp for one sequence and language, or "" when no
			// such row exists.
			string sqlstmt = "";
			string str = "";
			SQLiteCommand cmd = cons.CreateCommand();


			sqlstmt = "SELECT description FROM GroupLang WHERE sequence=@seq AND langID=@lang";
			cmd.CommandText = sqlstmt;
			cmd.Parameters.AddWithValue("@seq", lSequence);
			cmd.Parameters.AddWithValue("@lang", strLangID);
			Object o = cmd.ExecuteScalar();
			if (o == null || string.IsNullOrEmpty(o.ToString()))
			{
				// no result
				str = @"";
			}
			else
			{
				str = o.ToString();
			}

			cmd.Dispose();

			return str;
		}


        /// <summary>
        /// Get the XA app name with the specified id and language id
        /// Fall back to ENG if no matching found
        /// </summary>
        /// <param name="strUID"></param>
        /// <param name="strLangID"></param>
		public string getAppName(string strUID, string strLangID)
		{
			// Looks up the app name in the requested language, then in "ENG". Returns "" when
			// neither exists or the stored text is empty.
			string sqlstmt = "";
			string str = "";
			SQLiteCommand cmd = cons.CreateCommand();

			sqlstmt = "SELECT description FROM AppLang WHERE uniqID=@UID AND langID=@lang";
			cmd.CommandText = sqlstmt;
			cmd.Parameters.AddWithValue("@UID", strUID);
			cmd.Parameters.AddWithValue("@lang", strLangID);
			Object o = cmd.ExecuteScalar();

			if (o == null || string.IsNullOrEmpty(o.ToString()))
			{
				// A missing or empty "ENG" text is not retried, because "ENG" was the language
				// just asked for.
				if (strLangID != "ENG")
				{
					// no result, fall back to ENG
					sqlstmt = "SELECT description FROM AppLang WHERE uniqID=@UID AND langID=@lang";
					cmd.CommandText = sqlstmt;
					cmd.Parameters.AddWithValue("@UID", strUID);
					cmd.Parameters.AddWithValue("@lang", "ENG");
					o = cmd.ExecuteScalar();

					if (o == null || string.IsNullOrEmpty(o.ToString()))
					{
						str = @"";
					}
					else
					{
						str = o.ToString();
					}
				}
				else
				{
					str = @"";
				}
			}
			else
			{
				str = o.ToString();
			}

			cmd.Dispose();

			return str;
		}

		/// <summary>
		/// Get the XA app description in the specified language
		/// </summary>
		/// <param name="strUID"></param>
		/// <param name="strLangID"></param>
		public string getAppDescription(string strUID, string strLangID)
		{
			// Same fallback as getAppName, but it returns the information column: the RTF text
			// AddApp loaded from the description file, or "".
			string sqlstmt = "";
			string str = "";
			SQLiteCommand cmd = cons.CreateCommand();

			try
			{
				sqlstmt = "SELECT information FROM AppLang WHERE uniqID=@UID AND langID=@lang";

				cmd.CommandText = sqlstmt;
				cmd.Parameters.AddWithValue("@UID", strUID);
				cmd.Parameters.AddWithValue("@lang", strLangID);
				Object o = cmd.ExecuteScalar();

				if (o == null || string.IsNullOrEmpty(o.ToString()))
				{
					if (strLangID != "ENG")
					{
						// no result, fall back to ENG
						sqlstmt = "SELECT information FROM AppLang WHERE uniqID=@UID AND langID=@lang";
						cmd.CommandText = sqlstmt;
						cmd.Parameters.AddWithValue("@UID", strUID);
						cmd.Parameters.AddWithValue("@lang", "ENG");
						o = cmd.ExecuteScalar();

						if (o == null || string.IsNullOrEmpty(o.ToString()))
						{
							str = @"";
						}
						else
						{
							str = o.ToString();
						}
					}
					else
					{
						str = @"";
					}
				}
				else
				{
					str = o.ToString();
				}
			}
			catch (Exception ex)
			{
				Trace.TraceError("XADB:getAppDescription:{0}", ex.Message);
				throw ex;
			}
			finally
			{
				cmd.Dispose();
			}

			return str;
		}


        /// <summary>
        /// Remove all files listed for the specified xa uid 
        /// </summary>
        /// <param name="UID"></param>
		public void DeleteFiles(string UID)
		{

			// Deletes the app's files on disk and then tries to remove each one's folder. Errors
			// are logged and not rethrown.
			SQLiteCommand cmd = cons.CreateCommand();

			try
			{
				// The sort key is a path's folder part. Removing every backslash gives the set of
				// other characters in the path, and rtrim strips those characters from the end,
				// leaving everything up to the last backslash: "C:\X\Y\f.dll" gives "C:\X\Y\".
				// Sorting these descending puts a subfolder before its parent, so a parent folder
				// can be empty when its turn comes.
				String sqlstmt = "SELECT fileLoc FROM FileInfo WHERE uniqID=@UID ORDER BY lower(rtrim(fileLoc, replace(fileLoc, '\\', '' ))) DESC";
				cmd.CommandText = sqlstmt;
				cmd.Parameters.AddWithValue("@UID", UID);

				SQLiteDataReader rdr = cmd.ExecuteReader();
				while (rdr.Read())
				{
					String str = rdr["fileLoc"].ToString();
					// Paths that no longer exist are skipped, so their folders are not touched
					// either.
					if (File.Exists(str))
					{
						// remove the directory after all the files are removed
						string path = Path.GetDirectoryName(str);

						// ignore all exceptions -- we don't care if the file is still there
						try
						{
							File.Delete(str);
							// Directory.Delete without recursion only removes an empty folder. A
							// folder that still holds other files throws, and the throw is
							// swallowed here.
							Directory.Delete(path);
						}
						catch (Exception)
						{

						}

					}
				}
				rdr.Close();
			}
			catch(Exception ex)
			{
				Trace.TraceError("XADB: DeleteFiles - {0}", ex.Message);
			}
			finally
			{
				cmd.Dispose();
			}
		}

		public string EncodeStringArray(string[] input)
		{
			// Puts DELIM after each element, so { "A", "B" } becomes "A;B;". A null or empty array
			// gives "".
			StringBuilder sb = new StringBuilder();

			if (input != null && input.Length > 0)
			{
				foreach (string s in input)
				{
					sb.AppendFormat(@"{0}{1}", s, DELIM);
				}
			}

			return sb.ToString();
		}

		public string[] DecodeStringArray(string input)
		{
			// Reverses EncodeStringArray: "A;B;" gives { "A", "B" }. Null or "" gives null, not an
			// empty array.
			string[] strList = null;
			if (input != null && input.Length > 0)
			{
				// TrimEnd removes every trailing delimiter, so "A;;" also gives { "A" }.
				if (input.EndsWith(DELIM.ToString()))
					input = input.TrimEnd(DELIM);

				strList = input.Split(DELIM);
			}

			return strList;
		}

		private string EncodeAppRequirements(List<AppRequirement> appRequirements)
		{
			// Same layout as EncodeStringArray, using each requirement's ToString.
			StringBuilder sb = new StringBuilder();

			if (appRequirements != null && appRequirements.Count > 0)
			{
				foreach (AppRequirement ar in appRequirements)
				{
					sb.AppendFormat(@"{0}{1}", ar.ToString(), DELIM);
				}
			}

			return sb.ToString();
		}

		private List<AppRequirement> DecodeAppRequirements(string input)
		{
			// The input is split without trimming, so every piece, including the empty one after a
			// trailing delimiter, is passed to AppRequirement.FromString. Null or "" gives an
			// empty list.
			List<AppRequirement> arList = new List<AppRequirement>();
			if (input != null && input.Length > 0)
			{
				string[] str = input.Split(DELIM);
				foreach (string s in str)
				{
					arList.Add(AppRequirement.FromString(s));
				}
			}

			return arList;
		}

		/// <param name="strGrpParent"></param>
		/// <param name="strAccpacParent"></param>
		private string getParent(string strGrpParent, string strAccpacParent)
		{
			// Chooses the parent written for a group. A non-empty parentAccpacID wins. Otherwise
			// the manifest parentID is mapped to its generated group ID through MenuIDMap.
			// GrpFile.GRP_MENU_ID is used when there is no parent or no mapping.
			string str = GrpFile.GRP_MENU_ID;

			if (string.IsNullOrEmpty(strAccpacParent))
			{
				if (!string.IsNullOrEmpty(strGrpParent))
				{
					// need to map the menuID to the generated menuID based on the UID and menuID

					// get the generatedID
					SQLiteCommand cmd = cons.CreateCommand();
					// min() is there so that only one row is returned
					cmd.CommandText = "SELECT min(groupID) FROM MenuIDMap WHERE menuID=@menuID";
					// The lookup is by menu ID alone, across all installed apps. When several apps
					// use the same menu ID, min() picks the lowest generated ID.
					cmd.Parameters.AddWithValue("@menuID", strGrpParent);
					Object o = cmd.ExecuteScalar();
					if (!string.IsNullOrEmpty(o.ToString()))
					{
						str = o.ToString();
					}

					cmd.Dispose();
				}
			}
			else
			{
				str = strAccpacParent;
			}

			return str;
		}


		/// <summary>
		/// write the xmenu file using grp file
		/// </summary>
		/// <param name="grpFile"></param>
		public void GrpWriteXmenu(GrpFile grpFile)
		{
			// write the xmenu
			SQLiteCommand cmd = cons.CreateCommand();
			// Each suite menu that some add-on hangs under is written once.
			cmd.CommandText = "SELECT DISTINCT parentAccpacID FROM GroupInfo WHERE parentAccpacID <> \"\"";
			SQLiteDataReader rdr = cmd.ExecuteReader();
			while (rdr.Read())
			{
				// One entry is written per distinct non-empty parentAccpacID across all installed
				// apps.
				grpFile.WriteXmenu(rdr["parentAccpacID"].ToString());
			}
			rdr.Close();

			cmd.Dispose();
		}

		/// <summary>
		/// Write all the grp file entries
		/// </summary>
		/// <param name="grpFile"></param>
		public void GrpWriteAllEntries(GrpFile grpFile, bool useNewIcon)
		{
			// write the rest of the entries
			SQLiteCommand cmd = cons.CreateCommand();
			// Writes every group row of every installed app. The row's section decides the writer.
			// Descriptions are always taken in "ENG", and parents are resolved through getParent.
			// Rows whose section matches none of the three cases are skipped.
			cmd.CommandText = "SELECT * FROM GroupInfo";
			SQLiteDataReader rdr = cmd.ExecuteReader();
			while (rdr.Read())
			{
				switch (rdr["section"].ToString())
				{
					case Grp.SECTION_MENU:
						grpFile.WriteMenu(rdr["generatedID"].ToString(), GetDescription(rdr.GetInt64(rdr.GetOrdinal("sequence")), "ENG"), rdr["icon"].ToString(), getParent(rdr["parentID"].ToString(), rdr["parentAccpacID"].ToString()));
						break;

					case Grp.SECTION_PROGRAM:
						grpFile.WriteProgram(rdr["generatedID"].ToString(), GetDescription(rdr.GetInt64(rdr.GetOrdinal("sequence")), "ENG"), getParent(rdr["parentID"].ToString(), rdr["parentAccpacID"].ToString()), rdr["programType"].ToString(), rdr["file"].ToString(), DecodeStringArray(rdr["rsc"].ToString()), false);
						break;

					case Grp.SECTION_ITEM:
						string strIconFilename;
						// Items without an old icon always use icon. Items with an old icon use
						// icon only when useNewIcon is set, and iconold otherwise.
						if (rdr["iconold"].ToString().Length == 0)
						{
							strIconFilename = rdr["icon"].ToString();
						}
						else
						{
							if (useNewIcon)
							{
								strIconFilename = rdr["icon"].ToString();
							}
							else
							{
								strIconFilename = rdr["iconold"].ToString();
							}
						}

						grpFile.WriteItem(rdr["generatedID"].ToString(), GetDescription(rdr.GetInt64(rdr.GetOrdinal("sequence")), "ENG"), strIconFilename, getParent(rdr["parentID"].ToString(), rdr["parentAccpacID"].ToString()), rdr["objID"].ToString(), DecodeStringArray(rdr["rsc"].ToString()));
						break;
				}
			}
			rdr.Close();

			cmd.Dispose();
		}

        /// <summary>
        /// Write UI entries using roto file
        /// </summary>
        /// <param name="rotoFile"></param>
		public void RotoWriteUIs(RotoFile rotoFile)
		{
			// write the current active UIs
			SQLiteCommand cmd = cons.CreateCommand();
			try
			{
				// Only COMOBJECT entries are written here, which includes those AddApp created for
				// OCX groups.
				cmd.CommandText = "SELECT * FROM Roto WHERE type='COMOBJECT'";
				SQLiteDataReader rdr = cmd.ExecuteReader();
				while (rdr.Read())
				{
					rotoFile.WriteEntry(rdr["rotoID"].ToString(), Roto.TYPE_COMOBJECT, rdr["objName"].ToString());
				}
				rdr.Close();
			}
			finally
			{
				cmd.Dispose();
			}
		}

        /// <summary>
        /// Write VIEW entries using roto file
        /// </summary>
        /// <param name="rotoFile"></param>
		public void RotoWriteViews(RotoFile rotoFile)
		{
			SQLiteCommand cmd = cons.CreateCommand();
			try
			{
				// Views that are not subclasses. Subclass views are written per subclass module by
				// RotoWriteSubclassViews.
				cmd.CommandText = "SELECT * FROM Roto WHERE type='VIEW' AND isSubClass=0";
				SQLiteDataReader rdr = cmd.ExecuteReader();
				while (rdr.Read())
				{
					rotoFile.WriteEntry(rdr["rotoID"].ToString(), Roto.TYPE_VIEW, rdr["objName"].ToString());
				}
				rdr.Close();
			}
			finally
			{
				cmd.Dispose();
			}
		}

        /// <summary>
        /// Write VIEW entries by subclass using roto file.
        /// </summary>
        /// <param name="rotoFile"></param>
        /// <param name="subClass"></param>
        public void RotoWriteSubclassViews(RotoFile rotoFile, string subClass)
		{
			SQLiteCommand cmd = cons.CreateCommand();
			try
			{
				cmd.CommandText = "SELECT * FROM Roto WHERE type='VIEW' AND isSubClass=1 AND subClassViewID like @subClass";
				// A prefix match: passing "AR" selects every subclass view whose subClassViewID
				// starts with "AR".
				cmd.Parameters.AddWithValue("@subClass", subClass + "%");
				SQLiteDataReader rdr = cmd.ExecuteReader();
				while (rdr.Read())
				{
					rotoFile.WriteSubclassEntry(rdr["rotoID"].ToString(), Roto.TYPE_VIEW, rdr["objName"].ToString(), rdr["subClassViewID"].ToString());
				}
				rdr.Close();
			}
			finally
			{
				cmd.Dispose();
			}
		}

        /// <summary>
        /// Write entries using security resource file
        /// </summary>
        /// <param name="secRscFile"></param>
		public void SecRscWriteEntries(SecRscFile secRscFile)
		{
			SQLiteCommand cmd = cons.CreateCommand();
			try
			{
				// select all distinct resource entries
				cmd.CommandText = "SELECT DISTINCT rscID,description FROM Resource";
				// DISTINCT applies to the ID and description pair. A resource with a different
				// text in each language is written once per distinct text.
				SQLiteDataReader rdr = cmd.ExecuteReader();
				while (rdr.Read())
				{
					secRscFile.WriteEntry(rdr["rscID"].ToString(), rdr["description"].ToString());
				}
				rdr.Close();
			}
			finally
			{
				cmd.Dispose();
			}
		}

        /// <summary>
        /// Write rpt file info using ini file
        /// </summary>
        /// <param name="rptIniFile"></param>
		public void RptIniFileWriteEntries(RptIniFile rptIniFile)
		{
			SQLiteCommand cmd = cons.CreateCommand();
			try
			{
				// Each stored report text is written as one section, in whatever order the query
				// returns.
				cmd.CommandText = "SELECT content FROM ReportInfo";
				SQLiteDataReader rdr = cmd.ExecuteReader();
				while (rdr.Read())
				{
					rptIniFile.WriteSection(rdr["content"].ToString());
				}
				rdr.Close();
			}
			finally
			{
				cmd.Dispose();
			}
		}

		public List<string> GetSubclassList()
		{
			List<string> list = new List<string>();
			SQLiteCommand cmd = cons.CreateCommand();
			try
			{
				// The first two characters of each subclass view ID, each listed once. These are
				// the prefixes RotoWriteSubclassViews expects.
				cmd.CommandText = "SELECT DISTINCT SUBSTR(subClassViewID,1,2) AS subClassModule FROM Roto WHERE type='VIEW' AND isSubClass=1";
				SQLiteDataReader rdr = cmd.ExecuteReader();
				while (rdr.Read())
				{
					list.Add(rdr["subClassModule"].ToString());
				}
				rdr.Close();
			}
			finally
			{
				cmd.Dispose();
			}
			return list;
		}


        /// <summary>
        /// Get the info for the specified uid
        /// </summary>
        /// <param name="uid"></param>
		public AppInfo GetInstalledApp(string uid)
		{
			AppInfo appInfo = null;
			SQLiteCommand cmd = cons.CreateCommand();
			try
			{
				// date(installDate) reduces the stored value to a date, so GetDateTime returns
				// midnight of the install day.
				cmd.CommandText = "SELECT uniqID, majorVer, minorVer, build, revision, date(installDate) AS installDate, Type, moduleID, moduleVer FROM GeneralAppInfo WHERE uniqID=@UID";
				cmd.Parameters.AddWithValue("@UID", uid);
				SQLiteDataReader rdr = cmd.ExecuteReader();

				// Returns null when the ID is not installed. Name and description come from the
				// "ENG" rows in AppLang.
				if(rdr.Read())
				{
					appInfo = new AppInfo(
						rdr["uniqID"].ToString(),
						getAppName(rdr["uniqID"].ToString(), "ENG"),
						rdr.GetInt32(rdr.GetOrdinal("majorVer")),
						rdr.GetInt32(rdr.GetOrdinal("minorVer")),
						rdr.GetInt32(rdr.GetOrdinal("build")),
						rdr.GetInt32(rdr.GetOrdinal("revision")),
						rdr.GetDateTime(rdr.GetOrdinal("installDate")),
						getAppDescription(rdr["uniqID"].ToString(), "ENG"),
						rdr.GetInt32(rdr.GetOrdinal("Type")),
						rdr["moduleID"].ToString(),
						rdr["moduleVer"].ToString());
				}
				rdr.Close();
				rdr.Dispose();
			}
			catch (Exception ex)
			{
				Trace.TraceError("XADB: GetInstalledApp - {0}", ex.Message);
				throw ex;
			}
			finally
			{
				cmd.Dispose();
			}
			return appInfo;
		}

        /// <summary>
        /// Get all the currently installed apps
        /// </summary>
		public List<AppInfo> GetInstalledApps()
		{
			List<AppInfo> list = new List<AppInfo>();
			SQLiteCommand cmd = cons.CreateCommand();
			try
			{
				cmd.CommandText = "SELECT uniqID, majorVer, minorVer, build, revision, date(installDate) AS installDate, Type, moduleID, moduleVer FROM GeneralAppInfo";
				SQLiteDataReader rdr = cmd.ExecuteReader();
				while (rdr.Read())
				{
					// Name and description are looked up with a separate query for each app, while
					// this reader is still open.
					AppInfo appInfo = new AppInfo(
						rdr["uniqID"].ToString(),
						getAppName(rdr["uniqID"].ToString(), "ENG"),
						rdr.GetInt32(rdr.GetOrdinal("majorVer")),
						rdr.GetInt32(rdr.GetOrdinal("minorVer")),
						rdr.GetInt32(rdr.GetOrdinal("build")),
						rdr.GetInt32(rdr.GetOrdinal("revision")),
						rdr.GetDateTime(rdr.GetOrdinal("installDate")),
						getAppDescription(rdr["uniqID"].ToString(), "ENG"),
						rdr.GetInt32(rdr.GetOrdinal("Type")),
						rdr["moduleID"].ToString(),
						rdr["moduleVer"].ToString());
					list.Add(appInfo);
				}
				rdr.Close();
				rdr.Dispose();
			}
			finally
			{
				cmd.Dispose();
			}
			return list;
		}


		/// <summary>
		/// Check if entitlement has been added for the specified XA or app
		/// </summary>
		/// <param name="uid"></param>
		private bool CheckApp(string uid)
		{
			bool r = false;

			try
			{
				SQLiteCommand cmd = cons.CreateCommand();
				// True only for a non-trial entitlement for this ID whose expiry date is today or
				// later. Any error is logged and counts as false.
				cmd.CommandText = "SELECT count(*) FROM entitlement WHERE ID=@uid AND (date(expiryDate) >= date('now')) AND trial=0";
				cmd.Parameters.AddWithValue("@uid", uid);
				int count = Convert.ToInt32(cmd.ExecuteScalar());
				r = count > 0;
				cmd.Dispose();
			}
			catch (Exception ex)
			{
				Trace.TraceError("XADB:CheckApp: {0}", ex.Message);
			}


			return r;
		}

		/// <summary>
		/// Check if entitlement has been added for the specified list of modules
		/// </summary>
		/// <param name="appRequirements"></param>
		private bool CheckModules(List<AppRequirement> appRequirements)
		{
			bool r = false;

			try
			{
				r = true;
				SQLiteCommand cmd;
				foreach (AppRequirement ar in appRequirements)
				{
					cmd = cons.CreateCommand();
					// Every requirement must have a current entitlement. The ID checked is "SM"
					// for modules that are part of SM, and otherwise the first two characters of
					// the module name. Trial rows count here. An empty list passes, and a null
					// list or any error gives false.
					cmd.CommandText = "SELECT count(*) FROM entitlement WHERE ID=@id AND (date(expiryDate) >= date('now'))";
					if (ar.modulePartOfSM)
					{
						cmd.Parameters.AddWithValue("@id", "SM");
					}
					else
					{
						cmd.Parameters.AddWithValue("@id", ar.Module.Substring(0,2));
					}

					int count = Convert.ToInt32(cmd.ExecuteScalar());
					if (count == 0)
					{
						r = false;
					}
					cmd.Dispose();
				}
			}
			catch (Exception ex)
			{
				r = false;
				Trace.TraceError("XADB:CheckModules: {0}", ex.Message);
			}

			return r;
		}

		/// <summary>
		/// Check for entitlement of the specified XA file
		/// </summary>
		/// <param name="manifest">Manifest of the XA app to be checked</param>
		public bool CheckEntitlement(Manifest manifest)
		{
			// Each check runs only when its manifest flag is set. A manifest with neither flag
			// passes.
			bool b = true;
			if (manifest.LicenseCheck)
				b = CheckApp(manifest.UniqID);

			if (b && manifest.ScCheck)
				b = CheckModules(manifest.AddOn);

			return b;
		}

		/// <summary>
		/// Get the trial expiry of a specific xa.
		/// </summary>
		/// <param name="manifest"></param>
		public DateTime GetTrialExpiry(Manifest manifest)
		{
			DateTime date = DateTime.MinValue;

			// Without a trial, or after an error, DateTime.MinValue is returned, which CheckTrial
			// treats as expired.
			if (manifest.HasTrial)
			{
				try
				{
					SQLiteCommand cmd = cons.CreateCommand();
					cmd.CommandText = "SELECT * FROM InstallHistory WHERE uniqID=@uid";
					cmd.Parameters.AddWithValue("@uid", manifest.UniqID);
					SQLiteDataReader rdr = cmd.ExecuteReader();

					if (rdr.HasRows)
					{
						// has record, its first install date + trial days
						if (rdr.Read())
						{
							// installDate is a date, so the expiry is midnight plus Trial days. An
							// install on day D with Trial 14 gives D+14 at 00:00.
							date = rdr.GetDateTime(rdr.GetOrdinal("installDate")).AddDays(manifest.Trial);
						}
					}
					else
					{
						// no record, start with today + trial days
						date = DateTime.Now.AddDays(manifest.Trial);
					}
					rdr.Close();
					rdr.Dispose();
					cmd.Dispose();
				}
				catch (Exception ex)
				{
					Trace.TraceError("XADB:GetTrialExpiry: {0}", ex.Message);
				}
			}

			return date;
		}

		/// <summary>
		/// Check to see if the trial period is still valid
		/// </summary>
		/// <param name="manifest"></param>
		public bool CheckTrial(Manifest manifest)
		{
			// Still valid while the expiry is later than the current time; DateTime.MinValue is
			// never valid.
			return (GetTrialExpiry(manifest) >= DateTime.Now);
		}

		public bool GetExpiry(string uid, out DateTime expiry, out bool isTrial)
		{
			bool b = false;
			expiry = DateTime.MinValue;
			isTrial = false;

			try
			{
				SQLiteCommand cmd = cons.CreateCommand();
				// Only rows with checkDate 1 are read, which includes the trial and test rows
				// AddApp writes. Returns false, with MinValue and not a trial, when there is none.
				cmd.CommandText = "SELECT * FROM entitlement WHERE ID=@uid AND checkDate=1";
				cmd.Parameters.AddWithValue("@uid", uid);
				SQLiteDataReader rdr = cmd.ExecuteReader();

				if (rdr.HasRows && rdr.Read())
				{
					expiry = rdr.GetDateTime(rdr.GetOrdinal("expiryDate"));
					isTrial = rdr.GetBoolean(rdr.GetOrdinal("trial"));
					b = true;
				}

				rdr.Close();
				rdr.Dispose();
				cmd.Dispose();
			}
			catch (Exception ex)
			{
				Trace.TraceError("XADB:GetExpiry: {0}", ex.Message);
			}

			return b;
		}

		public bool HasLicenseRecord()
		{
			bool r = false;

			try
			{
				SQLiteCommand cmd = cons.CreateCommand();
				// True when any row has checkDate 1 and trial 0, a combination AddApp never writes
				// itself.
				cmd.CommandText = "SELECT count(*) FROM entitlement WHERE checkDate=1 and trial=0";
				int count = Convert.ToInt32(cmd.ExecuteScalar());
				r = count > 0;
				cmd.Dispose();
			}
			catch (Exception ex)
			{
				Trace.TraceError("XADB:HasLicenseRecord: {0}", ex.Message);
			}

			return r;
		}

		public bool CheckDevLicense()
		{
			// Valid only when a non-trial, unexpired entitlement exists for devModeUid.
			return CheckApp(devModeUid);
		}
	}
}
