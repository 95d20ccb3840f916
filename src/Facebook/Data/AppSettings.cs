/*
 * Persists app-wide settings. Write puts a version number, the current user id, the last contact
 * sync time and the purge flag into a binary stream, while the machine id goes into the
 * application settings store under the key "MachineId". Read expects the same field order and
 * checks the stored version against this instance's version before reading anything else. On a
 * mismatch it throws, so callers must handle that exception.
 */
using System;
using System.IO;
using Facebook.Extensions;

namespace Facebook.Data
{
    public class AppSettings : IBinarySerializable
    {
        /// <summary>
        /// Format version that Write puts first; Read rejects a stream whose leading int differs
        /// from this value, so change it whenever the field order changes.
        /// </summary>
        private int appSettingsVersion = 4;

        public AppSettings()
        {
        }

        public AppSettings(int appSettingsVersion)
        {
            this.appSettingsVersion = appSettingsVersion;
        }

        public int AppSettingsVersion
        {
            get
            {
                return this.appSettingsVersion;
            }

            set
            {
                this.appSettingsVersion = value;
            }
        }

        public string CurrentUserId { get; set; }

        public DateTime LastContactSync { get; set; }

        public bool PurgeDataCache { get; set; }

        public bool MachineIdRetrieved
        {
            get
            {
                // True once a non-empty machine id has been loaded or assigned; null and empty
                // both count as not retrieved.
                return !string.IsNullOrEmpty(MachineId);
            }
        }

        public string MachineId { get; set; }
		
		public string FacebookInternal { get; set; }

        public void Write(BinaryWriter writer)
        {
            writer.Write(AppSettingsVersion);
            writer.WriteSafeString(CurrentUserId);
            writer.Write(LastContactSync);
            writer.Write(PurgeDataCache);
            // MachineId is not part of the stream; Read recovers it from this same settings key,
            // not from the reader.
            IsoStorageFileExtensions.SetApplicationSettingsValue("MachineId", MachineId);
        }

        public void Read(BinaryReader reader)
        {
            var fileVersion = reader.ReadInt32();

            // Fields are read in the exact order Write wrote them; any reordering in one method
            // must be mirrored in the other.
            if (fileVersion == this.AppSettingsVersion)
            {
                this.CurrentUserId = reader.ReadString();
                this.LastContactSync = reader.ReadDateTime();
                this.PurgeDataCache = reader.ReadBoolean();
                string machineId;

                // When the key is absent, MachineId keeps whatever value it already had.
                if (IsoStorageFileExtensions.TryGetApplicationSettingsValue("MachineId", out machineId))
                {
                    this.MachineId = machineId;
                }
            }
            else
            {
                var message = string.Format("App settings file version {0} doesn't match current code ({1}) and will be ignored.", fileVersion, this.AppSettingsVersion);

                // A version mismatch aborts the whole read, so no field is assigned in that case.
                throw new Exception(message);
            }
        }
    }
}
