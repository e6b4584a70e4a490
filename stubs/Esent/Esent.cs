// Stand-in for Microsoft.Isam.Esent.Interop (ManagedEsent), the managed API of Windows' ESENT
// database engine, which no served package has. Only the members ESENTHelper calls. A database
// file here is a text file with one table name a line: GetTableNames reads it, JetDeleteTable
// drops a name inside the open transaction and JetCommitTransaction writes the file back. An
// instance's name stays taken until JetTerm, so a second instance of that name cannot be created.

using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Microsoft.Isam.Esent.Interop
{
    public enum JET_DbInfo { PageSize }

    public enum JET_param { DatabasePageSize }

    public enum AttachDatabaseGrbit { None }

    public enum OpenDatabaseGrbit { None, Exclusive }

    public enum CommitTransactionGrbit { None, LazyFlush }

    public enum EndSessionGrbit { None }

    public class JET_COLUMNDEF
    {
    }

    public struct JET_INSTANCE
    {
        internal string Name;

        internal bool Initialized;

        public static readonly JET_INSTANCE Nil = new JET_INSTANCE();

        public bool IsInvalid => Name == null;
    }

    public struct JET_SESID
    {
        internal int Value;

        public static readonly JET_SESID Nil = new JET_SESID();

        public bool IsInvalid => Value == 0;
    }

    public struct JET_DBID
    {
        internal string Path;
    }

    public static class Api
    {
        // The stand-in's files have no pages; it reports the engine's default page size.
        private const int DefaultPageSize = 8192;

        private static int lastSession;

        private static int systemPageSize;

        private static readonly HashSet<string> instanceNames = new HashSet<string>();

        private static readonly Dictionary<int, Dictionary<string, List<string>>> pendingTables = new Dictionary<int, Dictionary<string, List<string>>>();

        public static void JetGetDatabaseFileInfo(string databaseName, out int value, JET_DbInfo infoLevel)
        {
            if (!File.Exists(databaseName))
            {
                throw new FileNotFoundException("Database not found", databaseName);
            }
            value = DefaultPageSize;
        }

        public static void JetSetSystemParameter(JET_INSTANCE instance, JET_SESID sesid, JET_param paramid, int paramValue, string paramString)
        {
            systemPageSize = paramValue;
        }

        public static void JetCreateInstance(out JET_INSTANCE instance, string name)
        {
            if (!instanceNames.Add(name))
            {
                throw new System.InvalidOperationException("An instance named " + name + " is still running");
            }
            instance = new JET_INSTANCE { Name = name };
        }

        public static void JetInit(ref JET_INSTANCE instance)
        {
            instance.Initialized = true;
        }

        public static void JetBeginSession(JET_INSTANCE instance, out JET_SESID sesid, string username, string password)
        {
            if (!instance.Initialized)
            {
                throw new System.InvalidOperationException("The instance is not initialised");
            }
            sesid = new JET_SESID { Value = ++lastSession };
        }

        public static void JetAttachDatabase(JET_SESID sesid, string database, AttachDatabaseGrbit grbit)
        {
            if (!File.Exists(database))
            {
                throw new FileNotFoundException("Database not found", database);
            }
            if (systemPageSize != 0 && systemPageSize != DefaultPageSize)
            {
                throw new System.InvalidOperationException("The database page size does not match the engine's");
            }
        }

        public static void JetOpenDatabase(JET_SESID sesid, string database, string connect, out JET_DBID dbid, OpenDatabaseGrbit grbit)
        {
            dbid = new JET_DBID { Path = database };
        }

        public static IEnumerable<string> GetTableNames(JET_SESID sesid, JET_DBID dbid)
        {
            return File.ReadAllLines(dbid.Path).Where(line => line.Length > 0).ToList();
        }

        public static void JetBeginTransaction(JET_SESID sesid)
        {
            pendingTables[sesid.Value] = new Dictionary<string, List<string>>();
        }

        public static void JetDeleteTable(JET_SESID sesid, JET_DBID dbid, string table)
        {
            Dictionary<string, List<string>> pending = pendingTables[sesid.Value];
            if (!pending.ContainsKey(dbid.Path))
            {
                pending[dbid.Path] = GetTableNames(sesid, dbid).ToList();
            }
            pending[dbid.Path].Remove(table);
        }

        public static void JetCommitTransaction(JET_SESID sesid, CommitTransactionGrbit grbit)
        {
            foreach (KeyValuePair<string, List<string>> database in pendingTables[sesid.Value])
            {
                File.WriteAllLines(database.Key, database.Value);
            }
            pendingTables.Remove(sesid.Value);
        }

        // Ending a session rolls back the transaction it left open, as terminating the instance
        // does for every session.
        public static void JetEndSession(JET_SESID sesid, EndSessionGrbit grbit)
        {
            pendingTables.Remove(sesid.Value);
        }

        public static void JetTerm(JET_INSTANCE instance)
        {
            instanceNames.Remove(instance.Name);
            pendingTables.Clear();
        }
    }
}
