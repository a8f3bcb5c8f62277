/*
 * Owns the player's single SaveGame instance and moves it between local storage and the server.
 * The SaveGame property creates the save and loads it from FileName on first access; because
 * LoadFromDisk returns true, CreateNew, Persist and Delete all act on that cached instance.
 * Download and the awaitable Upload start a ServerAPI request and check it each frame through
 * Task.Yield until it finishes or the token is cancelled. The other Upload overload hands
 * completion to a callback instead. Every server call needs a valid anchor from
 * UserAnchorProvider: Download throws without one, and the uploads report failure.
 */
using System;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;
using Zenvelin.Helpers;
using Zenvelin.SBR2.server;

namespace Zenvelin.SBR2
{
    [CreateAssetMenu(fileName = "SaveGameProvider", menuName = "ScriptableObjects/SaveGameProvider", order = 1)]
    public class SaveGameProvider : ScriptableObject
    {
        public string FileName;

        [System.NonSerialized]
        protected SaveGame _loadedSaveGame;

        [System.NonSerialized]
        protected bool _initializedAsset = false;

        [Tooltip("EDITOR ONLY: Always TRUE if not in editor. Check to load the file '" + nameof(FileName) + "' from disk instead of using the savegame Asset referenced in '" + nameof(SaveGameAsset) + "'.")]
        [SerializeField]
        protected bool editorLoadFromDisk = true;
        /// <summary>
        /// Returns true whatever editorLoadFromDisk holds.
        /// </summary>
        public bool LoadFromDisk
        {
            get => true;
        }

        [SerializeField]
        protected SaveGame SaveGameAsset;
        public SaveGame _EditorSaveGameAsset
        {
            get => SaveGameAsset;
            set => SaveGameAsset = value;
        }

        [SerializeField]
        protected UserAnchorProvider UserAnchorProvider;

        public SaveGame SaveGame
        {
            get
            {
                if (LoadFromDisk)
                {
                    // Loaded once; later reads return the same instance until CreateNew or Delete
                    // replaces or clears it.
                    if (_loadedSaveGame == null)
                    {
                        _loadedSaveGame = ScriptableObject.CreateInstance<SaveGame>(); ;
                        _loadedSaveGame.Load(FileName);
                    }
                    return _loadedSaveGame;
                }
                else
                {
                    if (!_initializedAsset)
                    {
                        this.SaveGameAsset.Init();
                        _initializedAsset = true;
                    }
                    return this.SaveGameAsset;
                }
            }
        }

        /// <summary>
        /// Replaces the cached save with a blank instance without reading FileName, so the next
        /// Persist writes that blank save.
        /// </summary>
        public void CreateNew()
        {
            if (LoadFromDisk)
            {
                _loadedSaveGame = ScriptableObject.CreateInstance<SaveGame>();
            }
        }

        /// <summary>
        /// Goes through the SaveGame property, so the first call may load the file before saving
        /// it.
        /// </summary>
        public bool Persist()
        {
            return SaveGame.Save(null, true, LoadFromDisk);
        }

        public bool Delete()
        {
            if (LoadFromDisk)
            {
                // When nothing is loaded, a temporary instance performs the delete. Clearing the
                // cache makes the next SaveGame read load from FileName again.
                var deleted = (_loadedSaveGame ?? ScriptableObject.CreateInstance<SaveGame>()).DeleteFromDisk(FileName);
                _loadedSaveGame = null;
                return deleted;
            }

            return true;
        }

        /**
         * Request for this is done inside the main thread (may only run inside main). It's just 'async' to allow awaiting it.
         */
        public async Task<SaveGameGetRequest> Download(CancellationToken ct)
        {
            SaveGameGetRequest request = new SaveGameGetRequest();

            // Cancellation before the request starts returns a request marked RequestFailed.
            if (ct.IsCancellationRequested)
            {
                request.SetRequestError(RequestError.RequestFailed);
                return request;
            }

            if (UserAnchorProvider.UserAnchor.IsValid())
            {
                SaveGame.AddToIncrement(1);

                UserAnchor anchor = this.UserAnchorProvider.UserAnchor;

                request = ServerAPI.Instance.SaveGameGet(anchor.UniqueId, anchor.PlayerKey) as SaveGameGetRequest;
                // Cancellation while waiting returns the unfinished request, and the local save is
                // left untouched.
                while (!request.Finished)
                {
                    if (ct.IsCancellationRequested)
                    {
                        return request;
                    }

                    await Task.Yield();
                }

                var data = request.GetData<SaveGameGetData>();
                if (data != null)
                {
                    // parse save game
                    try
                    {
                        string base64decoded = Zenvelin.SBR2.server.Request.Base64Decode(data.data);
                        // Decoded text of 100 characters or fewer is not applied, and the local
                        // save stays as it was.
                        if (base64decoded.Length > 100)
                        {
                            // reset savegame before applying new data because new data
                            // may be less than existing data
                            SaveGame.Reset(true);

                            // load new data
                            JsonUtility.FromJsonOverwrite(base64decoded, SaveGame);

                            return request;
                        }
                    }
                    catch (Exception e)
                    {
                        // A decode or parse failure is recorded on the response, so callers can
                        // detect it by checking the returned request.
                        request.Response.Error = "decodingFailedOnClient";
                        request.Response.ErrorMessage = "Savegame decode failure! Error: " + e.Message;
                        Debug.LogError("Savegame decode failure! Error: " + e.Message);
                    }
                }

            }
            else
            {
                throw new Exception("Tried to download savegame with invalid anchor!");
            }

            return request;
        }

        /**
         * Request for this is done inside the main thread (may only run inside main). It's just 'async' to allow awaiting it.
         */
        public async Task<bool> Upload(CancellationToken ct, bool ignoreIncrement = false, string reason = null)
        {
            if (!String.IsNullOrEmpty(reason))
            {
                Main.Instance.AddToSaveGameUploadLog("Attempting upload because: " + reason + "\n");
            }
            else
            {
                Main.Instance.AddToSaveGameUploadLog("Attempting upload without reason.\n");
            }

            // The reason is logged before the cancellation and offline checks, so the log gets an
            // entry even when no upload happens.
            if (ct.IsCancellationRequested)
            {
                return false;
            }

            if (ServerAPI.OfflineMode)
            {
                return false;
            }

            if (UserAnchorProvider.UserAnchor.IsValid())
            {
                UserAnchor anchor = this.UserAnchorProvider.UserAnchor;

                Request request = ServerAPI.Instance.SaveGameSet(anchor.UniqueId, anchor.PlayerKey, ignoreIncrement, this.SaveGame);

                while (!request.Finished)
                {
                    if (ct.IsCancellationRequested)
                    {
                        return false;
                    }

                    await Task.Yield();
                }


                // Main is told about the result before success is returned.
                Main.Instance.OnSaveGameUploadComplete(request);

                return request.IsSuccess();
            }

            return false;
        }

        /// <summary>
        /// Fire-and-forget form that only passes a reason to the callback overload.
        /// </summary>
        public void Upload(string reason)
        {
            Upload(false, null, reason);
        }

        public void Upload(bool ignoreIncrement=false, System.Action<Zenvelin.SBR2.server.Request> onComplete = null, string reason = null)
        {
            if (!String.IsNullOrEmpty(reason))
            {
                Main.Instance.AddToSaveGameUploadLog("Attempting upload because: " + reason + "\n");
            }

            // In offline mode it returns without calling onComplete or notifying Main.
            if (ServerAPI.OfflineMode)
            {
                return;
            }

            if (UserAnchorProvider.UserAnchor.IsValid())
            {
                UserAnchor anchor = this.UserAnchorProvider.UserAnchor;

                ServerAPI.Instance.SaveGameSet(anchor.UniqueId, anchor.PlayerKey, ignoreIncrement, this.SaveGame, (request) =>
                    {
                        if (onComplete != null)
                        {
                            onComplete(request);
                        }

                        Main.Instance.OnSaveGameUploadComplete(request);
                    }
                );
            }
            else
            {
                // Without a valid anchor it builds a failed request marked InvalidParameters, so
                // callers and Main still get a completion.
                var request = new SaveGameSetRequest();
                request.SetRequestError(RequestError.InvalidParameters);
                if (onComplete != null)
                {
                    onComplete(request);
                }

                Main.Instance.OnSaveGameUploadComplete(request);
            }
        }
    }
}
