/*
 * Checks that ChiikawaIdleState survives a shutdown and boot on the same save folder, which
 * GameTest keeps for the whole test through its environment variable. Each test grants rewards
 * directly, stops the host so the save is written, sometimes edits the save file on disk, and
 * boots again to compare money, level, items, the notice text and what the HUD shows.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

namespace ChiikawaAdventure.Tests
{
    /// <summary>Progress kept by ChiikawaIdleState across boots, its backup, offline pay and levels.</summary>
    public class IdleStateTests : GameTest
    {
        // Shuts the game down (which saves) and boots it again on the same save folder.
        static void Reboot()
        {
            HostDriver.Shutdown();
            Boot();
        }

        [Fact]
        public void ProgressSavedInOneBootIsLoadedInTheNext()
        {
            Boot();
            // 20000 money funds the purchases; XPRequired(1) plus XPRequired(2) lifts the hero
            // from level 1 to 3.
            State.AddRewards(JobKind.Hunt, 20000, ChiikawaBalance.XPRequired(1) + ChiikawaBalance.XPRequired(2), 0, false, true);
            Assert.True(State.BuyAccessory(0));
            Assert.True(State.BuyAccessory(1));
            Assert.True(State.BuyCostume(ItemKind.Hat, 2));
            State.Equip(ChiikawaAccessories.Make(1).Id);
            double money = State.Money; int level = State.Level;
            string[] inventory = State.Inventory.Select(i => i.Id).ToArray();
            // The hat is read without a null check, so the costume purchase is expected to leave a
            // hat equipped.
            string accessory = State.Equipped(ItemKind.Accessory).Id, hat = State.Equipped(ItemKind.Hat).Id;
            Assert.Equal(3, level);
            Assert.Equal(ChiikawaAccessories.Make(1).Id, accessory);

            Reboot();

            Assert.Equal(money, State.Money);
            Assert.Equal(level, State.Level);
            Assert.Equal(inventory, State.Inventory.Select(i => i.Id).ToArray());
            // The null-conditional turns a lost equip into a failed comparison instead of an
            // exception.
            Assert.Equal(accessory, State.Equipped(ItemKind.Accessory)?.Id);
            Assert.Equal(hat, State.Equipped(ItemKind.Hat)?.Id);
            Assert.True(Shows("치이카와  Lv.3"));
        }

        [Fact]
        public void CorruptSaveFallsBackToTheBackup()
        {
            Boot();
            State.AddRewards(JobKind.Hunt, 1234, 0, 0, false, true);
            string path = State.SavePath;
            HostDriver.Shutdown();
            // Shutdown leaves a .bak copy beside the save; the main file is then overwritten with
            // invalid JSON so the next boot has to load the backup.
            Assert.True(File.Exists(path + ".bak"));
            File.WriteAllText(path, "{ this is not a save");

            Boot();

            Assert.Equal(1234, State.Money);
            Assert.Equal("이전 자동 저장을 복구했어요.", State.LastNotice);
            Assert.True(Shows("이전 자동 저장을 복구했어요."));
        }

        [Fact]
        public void SaveAnHourOldPaysTheOfflineReward()
        {
            Boot();
            double before = State.Money;
            string path = State.SavePath;
            HostDriver.Shutdown();
            long hourAgo = DateTime.UtcNow.AddHours(-1).Ticks;
            // Rewrites only the SavedUtcTicks value, allowing any spacing and a sign, so the save
            // looks an hour old.
            File.WriteAllText(path, Regex.Replace(File.ReadAllText(path), "\"SavedUtcTicks\"\\s*:\\s*-?\\d+", "\"SavedUtcTicks\": " + hourAgo));

            Boot();

            // Hunt pays 2 money per idle tick; offline pays half a tick every 3 s: 2 × 600 = 1200.
            ChiikawaBalance.IdleRewards(JobKind.Hunt, out double idleMoney, out _, out _);
            // 3600 s at one tick per 3 s is 1200 ticks, paid at half, so the gain is idleMoney ×
            // 600.
            Assert.Equal(before + idleMoney * 600, State.Money);
            Assert.StartsWith("다시 만나 반가워요! 60분 동안의", State.LastNotice);
            Assert.True(Shows("다시 만나 반가워요! 60분 동안의"));
            Assert.True(Shows("돈 1,200원"));
        }

        [Fact]
        public void RewardsPastTheThresholdLevelUp()
        {
            Boot();
            Assert.Equal(1, State.Level);
            // Five points past the threshold: the level rises by one and the extra 5 carries over
            // as Experience.
            State.AddRewards(JobKind.Hunt, 0, State.RequiredExperience + 5, 0, false, true);
            // The short wait lets the HUD show the level-up text.
            HostDriver.Wait(0.2f);

            Assert.Equal(2, State.Level);
            Assert.Equal(5, State.Experience);
            Assert.True(Shows("레벨 업! Lv.2"));
            Assert.True(Shows("치이카와  Lv.2"));
        }
    }
}
