using Zenvelin.InputSystem;
using Zenvelin.SBR2.server;
using TMPro;
using UnityEngine;

namespace Zenvelin.SBR2
{
    /// <summary>
    /// Server debug panel, opened from the main debug panel: shows the connection state, the
    /// player's ids and the save game upload log, and can ping, upload the save game or toggle the
    /// offline mode. Labels are plain English like the other debug panels.
    /// </summary>
    public class UiDebugServerCtn : UiBaseForMatrix<UiStack>
    {
        public UserAnchorProvider UserAnchorProvider;
        public SaveGameProvider SaveGameProvider;

        public GameObject MainDebugCtn;
        public TextMeshProUGUI InfoTf;
        public TextMeshProUGUI UploadLogTf;

        public override UiStack GetUiStack()
        {
            return UiStack.Debug;
        }

        public void OnEnable()
        {
            updateInfo();
        }

        protected void updateInfo()
        {
            var anchor = UserAnchorProvider.UserAnchor;
            InfoTf.text = "Online: " + ServerAPI.IsOnline
                        + "\nOffline mode: " + ServerAPI.OfflineMode
                        + "\nUnique id: " + anchor.UniqueId
                        + "\nName: " + SaveGameProvider.SaveGame.Name + (SaveGameProvider.SaveGame.NameSynced ? " (synced)" : "");
            UploadLogTf.text = Main.Instance.SaveGameUploadLog;
        }

        public override bool OnPointerClick(GameObject target)
        {
            if (!target.transform.IsChildOf(transform))
                return false;

            if (target.name.Contains("Btn Server Ping"))
            {
                ServerAPI.Instance.UpdateIsOnline((online) => updateInfo());
            }
            else if (target.name.Contains("Btn Server Upload"))
            {
                SaveGameProvider.Upload(false, (request) => updateInfo(), "debug panel");
            }
            else if (target.name.Contains("Btn Server Toggle Offline"))
            {
                ServerAPI.OfflineMode = !ServerAPI.OfflineMode;
            }
            else if (target.name.Contains("Btn Server Back"))
            {
                SetActiveAndInput(false);
                MainDebugCtn.SetActive(true);
                return true;
            }
            else
            {
                return false;
            }

            updateInfo();
            return true;
        }
    }
}
