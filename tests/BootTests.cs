/*
 * Boots a first start through the terms and name dialogs, then boots again on the same data folder
 * and expects no dialogs and the same unique id and saved name.
 */
using UnityEngine;
using Xunit;
using Zenvelin.SBR2;

namespace Zenvelin.Tests
{
    public class BootTests : GameTest
    {
        static SaveGame SaveGame => SerializedDefaults.SharedAsset<SaveGameProvider>().SaveGame;
        static UserAnchor Anchor => SerializedDefaults.SharedAsset<UserAnchorProvider>().UserAnchor;

        [Fact]
        public void FirstStartAsksForTermsAndNameAndASecondStartComesBackAsTheSamePlayer()
        {
            BootFirstStart("Rider One");
            string id = Anchor.UniqueId;
            Assert.False(string.IsNullOrEmpty(id));
            Assert.Equal("Rider One", SaveGame.Name);
            Assert.True(SaveGame.NameSynced);
            Until(() => Game().IsALevelLoaded);

            // The host is replaced, but the data folder stays because only the test's own Dispose
            // deletes it, so the second boot reads what the first one wrote.
            Host.Dispose();
            EngineLoop.Reset();
            Boot();
            Until(() => Game() != null && Game().GameIsReady);
            Assert.Null(Dialog<DialogTermsOfService>());
            Assert.Null(Dialog<DialogChooseName>());
            Assert.Equal(id, Anchor.UniqueId);
            Assert.Equal("Rider One", SaveGame.Name);
        }
    }
}
