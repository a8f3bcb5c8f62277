/*
 * Hands the rest of the game one cached UserAnchor. Because LoadFromDisk returns true, the
 * UserAnchor property creates an instance on first read and fills it from anchor.json or
 * PlayerPrefs. DoSave writes that instance to both stores, and DoReset clears the asset and the
 * cached instance.
 */
using UnityEngine;
using Zenvelin.Helpers;

namespace Zenvelin.SBR2
{
    [CreateAssetMenu(fileName = "UserAnchorProvider", menuName = "ScriptableObjects/UserAnchorProvider", order = 1)]
    public class UserAnchorProvider : ScriptableObject
    {
        [Tooltip("EDITOR ONLY: Always TRUE if not in editor. Check to load the file 'FileName' from disk instead of using the anchor Asset referenced in 'AnchorAsset'.")]
        [SerializeField]
        protected bool editorLoadFromDisk = true;
        /// <summary>
        /// Returns true whatever editorLoadFromDisk holds.
        /// </summary>
        public bool LoadFromDisk
        {
            get => true;
        }

        protected UserAnchor _loadedAnchor;

        [SerializeField]
        protected UserAnchor UserAnchorAsset;

        public UserAnchor UserAnchor
        {
            get
            {
                if (LoadFromDisk)
                {
                    if (_loadedAnchor == null)
                    {
                        _loadedAnchor = ScriptableObject.CreateInstance<UserAnchor>();
                        _loadedAnchor.LoadFromDiskOrPrefs();
                    }
                    return _loadedAnchor;
                }
                else
                {
                    return UserAnchorAsset;
                }
            }
        }

        public bool DoSave()
        {
            // save to disk
            if(LoadFromDisk)
            {
                return this.UserAnchor.SaveToDiskAndPrefs();
            }

            return true;
        }

        /// <summary>
        /// The cached instance is cleared but kept, so the next UserAnchor read returns the emptied
        /// object rather than loading the stores again.
        /// </summary>
        public void DoReset(bool delete)
        {
            if(UserAnchorAsset != null)
            {
                UserAnchorAsset.Reset(delete);
            }
            if(_loadedAnchor != null)
            {
                _loadedAnchor.Reset(delete);
            }
        }
    }
}
