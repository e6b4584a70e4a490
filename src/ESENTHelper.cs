/*
 * Removes every table whose name contains a given substring from an ESE database file. First it
 * runs esentutl repair on the file in a hidden process limited to 20 seconds. Then it opens the
 * database through ManagedEsent with the page size read from the file, deletes the matching tables
 * in one transaction and commits. It returns 0 on success or when the file is missing, 1 on
 * timeout or exception, and otherwise esentutl's non-zero exit code.
 */
using Microsoft.Isam.Esent.Interop;

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;

using static FunctionCore.ServiceInterface;


namespace FunctionCore
{
    public class ESENTHelper
    {
        /// <summary>
        /// Table names are matched with string.Contains, which is case-sensitive, and progress goes
        /// to logFunc at each step.
        /// </summary>
        public static int DeleteTablesFromDB(string filePath, string toDelete, _LogFunc logFunc)
        {
            JET_INSTANCE instance = JET_INSTANCE.Nil;
            JET_SESID sesid = JET_SESID.Nil;
            try
            {
                if (!File.Exists(filePath))
                {
                    logFunc("File does not exist " + filePath);
                    // A missing file returns 0, the same value as success.
                    return 0;
                }
                logFunc("Folderpath to DB is " + filePath);

                // delete incorrect pages
                // user "/o" instead of "/m" -> could be an issue
                string arguments = " /p \"" + filePath + "\" /o";
                ProcessStartInfo startInfo = new ProcessStartInfo("esentutl.exe", arguments)
                {
                    CreateNoWindow = true,
                    WindowStyle = ProcessWindowStyle.Hidden,
                    UseShellExecute = true
                };
                logFunc("myinfo is" + startInfo.Arguments);
                using Process process = Process.Start(startInfo);
                // On timeout the method returns 1 without reading the exit code.
                if (!process.WaitForExit(
                    (int)TimeSpan.FromSeconds(20).TotalMilliseconds))
                {
                    logFunc("waiting for " + process.ProcessName + " timed out. Not able to delete webcachev01");
                    return 1;
                }
                if (process.ExitCode != 0)
                {
                    logFunc("esenutl.exe ended DB repair with Exitcode " + process.ExitCode);
                    // A failed repair returns esentutl's own exit code, so callers can tell it
                    // apart from the 1 used for timeouts and exceptions.
                    return process.ExitCode;
                }

                logFunc("esenutl.exe ended DB repair with Exitcode " + process.ExitCode);

                int pageSize;
                // The page size is read from the file and set as a global parameter before the
                // instance is created, so the instance matches the database's page size.
                Api.JetGetDatabaseFileInfo(filePath, out pageSize, JET_DbInfo.PageSize);
                Api.JetSetSystemParameter(JET_INSTANCE.Nil, JET_SESID.Nil, JET_param.DatabasePageSize, pageSize, null);

                JET_DBID dbid;

                Api.JetCreateInstance(out instance, "instance");
                Api.JetInit(ref instance);
                Api.JetBeginSession(instance, out sesid, null, null);
                Api.JetAttachDatabase(sesid, filePath, AttachDatabaseGrbit.None);
                // if I don't open the DB I get a weird cirtical MDD Error when doing the transaction
                // JetOpenDatabase was in original implementation
                Api.JetOpenDatabase(sesid, filePath, null, out dbid, OpenDatabaseGrbit.Exclusive);
                logFunc("successfully opened DB");

                // Table names are collected before the transaction begins, and all deletions share
                // that one transaction.
                IEnumerable<string> tableNames = Api.GetTableNames(sesid, dbid);
                Api.JetBeginTransaction(sesid);
                {
                    foreach (string tableName in tableNames)
                    {
                        if (tableName.Contains(toDelete))
                        {
                            Api.JetDeleteTable(sesid, dbid, tableName);
                            logFunc("Delete Table " + tableName);
                        }
                    }
                    // LazyFlush commits without waiting for the log to be flushed to disk.
                    Api.JetCommitTransaction(sesid, CommitTransactionGrbit.LazyFlush);
                }
                logFunc("successfully committed Transaction");
                logFunc("Editing DB ended successfully");

                return 0;
            }
            catch (Exception e)
            {
                // Any exception is logged by its message only and turned into return value 1.
                logFunc(e.Message);
                return 1;
            }
            finally
            {
                // The session and the instance are ended after an exception too, which rolls back
                // an open transaction and lets a later call create its instance again.
                if (!sesid.IsInvalid)
                {
                    Api.JetEndSession(sesid, EndSessionGrbit.None);
                }
                if (!instance.IsInvalid)
                {
                    Api.JetTerm(instance);
                }
            }

        }
    }
}
