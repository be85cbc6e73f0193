// Stand-in for Realm (not served here): configurations and the migration handed to MigrationCallback.
using System;
using System.IO;

namespace Realms
{
    public delegate void MigrationCallbackDelegate(Migration migration, ulong oldSchemaVersion);

    public abstract class RealmConfigurationBase
    {
        private readonly string _path;

        protected RealmConfigurationBase(string path)
        {
            _path = path ?? "default.realm";
        }

        public ulong SchemaVersion { get; set; }

        /// <summary>Accepted and ignored: the file is not encrypted here.</summary>
        public byte[] EncryptionKey { get; set; }

        /// <summary>
        /// A relative path lands in IXVABEX_DATA_DIR if set, else in LocalApplicationData/Ixvabex.
        /// </summary>
        public string DatabasePath
        {
            get
            {
                if (Path.IsPathRooted(_path))
                    return _path;
                var baseDir = Environment.GetEnvironmentVariable("IXVABEX_DATA_DIR");
                if (string.IsNullOrEmpty(baseDir))
                    baseDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "Ixvabex");
                return Path.GetFullPath(Path.Combine(baseDir, _path));
            }
        }
    }

    public class RealmConfiguration : RealmConfigurationBase
    {
        public RealmConfiguration(string optionalPath = null) : base(optionalPath)
        {
        }

        public MigrationCallbackDelegate MigrationCallback { get; set; }
    }

    public class Migration
    {
        internal Migration(Realm newRealm)
        {
            NewRealm = newRealm;
        }

        public Realm NewRealm { get; }
    }
}
