using System;
using System.IO;
using UnityEngine;

namespace Melvezo
{
    /// <summary>
    /// Data kept in one file under Application.persistentDataPath, at SavePath.
    /// </summary>
    public abstract class LocalStorage
    {
        /// <summary>
        /// When the data was last saved; data made default and not saved yet is older than any copy.
        /// </summary>
        public DateTime Timestamp { get; protected set; }

        public abstract string SavePath { get; }

        /// <summary>
        /// False leaves the file out of iOS backups.
        /// </summary>
        public virtual bool IOSBackupFlag
        {
            get { return true; }
        }

        protected string FullPath
        {
            get { return UnityPath.PlatformCombine(Application.persistentDataPath, SavePath); }
        }

        public virtual void MakeDefault()
        {
            Timestamp = DateTime.MinValue;
        }

        /// <summary>
        /// False when there is no file or it cannot be read.
        /// </summary>
        public abstract bool Load();

        /// <summary>
        /// Throws IOException when the file cannot be written.
        /// </summary>
        public abstract void Save();

        public void Delete()
        {
            if (File.Exists(FullPath)) File.Delete(FullPath);
        }
    }
}
