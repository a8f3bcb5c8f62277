/*
 * Holds the player's server identity, a UniqueId and PlayerKey pair, and keeps it in two stores:
 * the file anchor.json in Application.persistentDataPath and a PlayerPrefs entry keyed by that
 * same name. Saving and deleting touch both stores but return only the disk result, and loading
 * tries the file first and falls back to PlayerPrefs. Each store helper catches every exception
 * and returns false instead of throwing.
 */
using System;
using System.IO;
using UnityEngine;

namespace Zenvelin.SBR2
{
    [CreateAssetMenu(fileName = "DEBUG-UserAnchor", menuName = "ScriptableObjects/DEBUG-UserAnchor", order = 2)]
    public class UserAnchor : ScriptableObject
    {
        public const string FILENAME = "anchor.json";

        public string UniqueId;
        public string PlayerKey;

        public override string ToString()
        {
            return UniqueId + "," + PlayerKey;
        }

        /// <summary>
        /// Clears both fields in memory; delete also removes the file and the PlayerPrefs entry.
        /// </summary>
        public void Reset(bool delete)
        {
            UniqueId = null;
            PlayerKey = null;

            if (delete)
            {
                DeleteFromDiskAndPrefs();
            }
        }

        /// <summary>
        /// Valid only when both values are non-empty; the server calls in SaveGameProvider check
        /// this.
        /// </summary>
        public bool IsValid()
        {
            return !String.IsNullOrEmpty(UniqueId) && !String.IsNullOrEmpty(PlayerKey);
        }

        public static string GetPersistentFilePath()
        {
            return Application.persistentDataPath + "/" + FILENAME;
        }

        public bool SaveToDiskAndPrefs()
        {
            // The PlayerPrefs write runs even when the file write fails, but its result is not
            // returned.
            bool saveResult = saveToDisk();
            saveToPrefs();

            return saveResult;
        }

        public bool LoadFromDiskOrPrefs()
        {
            bool loadResult = loadFromDisk();
            if(!loadResult)
            {
                loadResult = loadFromPrefs();
            }
            return loadResult;
        }

        public bool DeleteFromDiskAndPrefs()
        {
            bool deleteResult = deleteFromDisk();
            deleteFromPrefs();
            return deleteResult;
        }


        protected bool saveToPrefs()
        {
            try
            {
                if (!String.IsNullOrEmpty(FILENAME))
                {
                    // JsonUtility serializes the public fields UniqueId and PlayerKey.
                    string json = UnityEngine.JsonUtility.ToJson(this);
                    PlayerPrefs.SetString(FILENAME, json);
                    return true;
                }
                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }

        protected bool loadFromPrefs()
        {
            try
            {
                if (!String.IsNullOrEmpty(FILENAME))
                {
                    if (PlayerPrefs.HasKey(FILENAME))
                    {
                        // Overwrites only the fields present in the stored JSON.
                        JsonUtility.FromJsonOverwrite(PlayerPrefs.GetString(FILENAME, ""), this);
                        return true;
                    }
                    return false;
                }
                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }

        protected bool deleteFromPrefs()
        {
            try
            {
                if (!String.IsNullOrEmpty(FILENAME))
                {
                    PlayerPrefs.DeleteKey(FILENAME);
                    return true;
                }
                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }

        protected bool saveToDisk()
        {
            try
            {
                if (!String.IsNullOrEmpty(FILENAME))
                {
                    string path = GetPersistentFilePath();
                    string json = UnityEngine.JsonUtility.ToJson(this);
                    File.WriteAllText(path, json);
                    return true;
                }
                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }

        protected bool loadFromDisk()
        {
            try
            {
                if (!String.IsNullOrEmpty(FILENAME))
                {
                    string path = GetPersistentFilePath();
                    if (File.Exists(path))
                    {
                        JsonUtility.FromJsonOverwrite(File.ReadAllText(path), this);
                        return true;
                    }
                }
                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }

        protected bool deleteFromDisk()
        {
            try
            {
                if (!String.IsNullOrEmpty(FILENAME))
                {
                    string path = GetPersistentFilePath();
                    if (File.Exists(path))
                    {
                        File.Delete(path);
                    }
                    // A file that does not exist counts as deleted.
                    return true;
                }
                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Loads each store in turn and records the values, then calls LoadFromDiskOrPrefs so the
        /// object ends with the usual choice. When a store is missing, its line shows whatever
        /// values were already in memory.
        /// </summary>
        public string ToStringDebug()
        {
            loadFromDisk();
            string disk = "disk: " + UniqueId + "," + PlayerKey;
            loadFromPrefs();
            string prefs = "prefs: " + UniqueId + "," + PlayerKey;

            LoadFromDiskOrPrefs();
            return disk + "\n" + prefs;
        }
    }
}
