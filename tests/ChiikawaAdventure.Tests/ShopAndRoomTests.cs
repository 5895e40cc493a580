/*
 * Exercises the shop, the item catalog and My Room by clicking on-screen labels, then checks the
 * shared State and the models under the player. Money is added straight through State.AddRewards.
 * Spending is measured as the drop in State.Money with a 20-coin margin, because auto-hunting
 * keeps earning during waits. ClickBy picks among repeated button labels by nearness to a name on
 * the same card. Wear and HasGear pair a wardrobe click with a check of the player's child models.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;

namespace ChiikawaAdventure.Tests
{
    /// <summary>The shop, the item catalog and My Room, played by clicking their labels.</summary>
    public class ShopAndRoomTests : GameTest
    {
        static ChiikawaIdleUI UI => ChiikawaIdleUI.Instance;

        /// <summary>
        /// Tops up money through the reward path, with the other two amounts zero and skipBonus
        /// set, so tests can afford purchases without playing.
        /// </summary>
        static void Give(double money) => State.AddRewards(JobKind.Hunt, money, 0, 0, skipBonus: true);

        // Clicks the shown text reading label that sits nearest to the shown text reading near
        // (on the same card or row).
        static void ClickBy(string label, string near)
        {
            var texts = HostDriver.ScreenTexts();
            // First throws when no text reads near, so a missing anchor fails the test here.
            var anchor = texts.First(t => t.text == near).screenRect.center;
            // Squared distance ranks the same as distance without a square root; of several
            // buttons with the same label, the one on the anchor's card is nearest.
            var target = texts.Where(t => t.text == label).OrderBy(t => (t.screenRect.center - anchor).sqrMagnitude).First();
            HostDriver.ClickAt(target.screenRect.center);
        }

        // The money taken by an action, allowing for the few coins auto-hunting may add meanwhile.
        static void AssertSpent(double expected, double before) => Assert.InRange(before - State.Money, expected - 20, expected);

        [Fact]
        public void BuyingAFriendNeedsItsPrice()
        {
            Begin();
            Click("상점");
            double before = State.Money;
            // With too little money the buy click must leave friend 1 locked and take nothing; the
            // upper bound allows for auto-hunt coins.
            ClickBy("구매하기", "하치와레");
            Assert.False(State.IsUnlocked(1));
            Assert.InRange(State.Money, before, before + 20);
            Assert.True(Shows("돈이 부족해요"));

            // Exactly the price is added, so the buy can succeed with nothing to spare.
            Give(ChiikawaBalance.CharacterPrice(1));
            before = State.Money;
            ClickBy("구매하기", "하치와레");
            Assert.True(State.IsUnlocked(1));
            AssertSpent(ChiikawaBalance.CharacterPrice(1), before);
            // After the purchase two cards show the owned label and six still show the buy label.
            Assert.Equal(2, Texts().Count(text => text == "보유 중"));
            Assert.Equal(6, Texts().Count(text => text == "구매하기"));
        }

        [Fact]
        public void RandomBoxRevealsAnItemRefundsADuplicateAndWearsIt()
        {
            Begin();
            Give(20000);
            Click("상점");
            Click("모자");
            double before = State.Money;
            Click("상자 열기");
            // The wait lets the box reveal finish before the 1500 price is checked.
            HostDriver.Wait(2f, 0.1f);
            AssertSpent(1500, before);
            // Assert.Single also proves the inventory held nothing before this box.
            EquipmentItem hat = Assert.Single(State.Inventory);
            Assert.Equal(ItemKind.Hat, hat.Kind);
            Assert.Contains(hat.Name, Texts());
            Assert.True(Shows("새 아이템 보관 완료"));
            Click("보관하기");

            // Owning every accessory makes the next accessory box a duplicate.
            for (int variant = 0; variant < ChiikawaAccessories.Count; variant++) State.BuyAccessory(variant);
            // Clearing the slot lets the Null check below, and the equip after it, start from an
            // empty slot.
            State.Unequip(ItemKind.Accessory);
            int owned = State.Inventory.Count;
            Click("소품");
            before = State.Money;
            Click("상자 열기");
            HostDriver.Wait(2f, 0.1f);
            // A duplicate refunds 300 of the 1500 price, for a net cost of 1200, and the inventory
            // count stays the same.
            AssertSpent(1500 - 300, before);
            Assert.Equal(owned, State.Inventory.Count);
            Assert.True(Shows("중복 · 300원 환급 완료"));
            // Single finds the one catalog accessory whose name is on screen, the revealed one,
            // and throws if none or several show.
            string revealed = ChiikawaAccessories.Catalog.Select(item => item.Name).Single(name => Texts().Contains(name));
            Assert.Null(State.Equipped(ItemKind.Accessory));
            Click("바로 착용");
            Assert.Equal(revealed, State.Equipped(ItemKind.Accessory)?.Name);
            // Equipping from the reveal also switches to the Room panel.
            Assert.Equal("Room", UI.CurrentPanel);
        }

        [Fact]
        public void CatalogTabListsItsKindAndRotateButtonsTurnThePreview()
        {
            Begin();
            Click("상점");
            Click("아이템 정보  ·  옷 / 모자 / 무기 / 소품 미리보기");
            Assert.Equal("Items", UI.CurrentPanel);
            // The hat count forms the tab label below; for example, 12 hats would give the label
            // ending in 12종.
            var hats = ChiikawaBalance.BoxPool(ItemKind.Hat).Where(item => item.Kind == ItemKind.Hat).ToList();
            // The first hat's name is absent before the tab click, so its later presence shows the
            // tab changed the list.
            Assert.DoesNotContain(hats[0].Name, Texts());
            Click("모자 " + hats.Count + "종");
            Assert.All(hats.Take(6), hat => Assert.Contains(hat.Name, Texts()));
            // The first outfit stays absent, so the hat tab lists only its own kind.
            Assert.DoesNotContain(ChiikawaBalance.BoxPool(ItemKind.Outfit)[0].Name, Texts());

            // The player wears no hat, so the only hat model is the one the catalog previews.
            Transform preview = UnityEngine.Object.FindFirstObjectByType<ChiikawaHatModel>().GetComponentInParent<Chiikawa3DCharacter>().transform;
            // GetComponentInParent climbs from the hat model to the character wearing it; its root
            // being the preview stage ties it to the catalog, not the world.
            Assert.Equal("My room · 3D preview stage", preview.root.name);
            Click("오른쪽 회전");
            float yaw = preview.localEulerAngles.y;
            // The yaw holding steady for half a second after a click shows each click turns by a
            // step and stops.
            HostDriver.Wait(0.5f, 0.1f);
            Assert.Equal(yaw, preview.localEulerAngles.y, 2);
            Click("오른쪽 회전");
            // One more right click adds 45 degrees, and Mathf.Repeat wraps into 0 to 360, so a yaw
            // of 330 gives 15.
            Assert.Equal(Mathf.Repeat(yaw + 45f, 360f), preview.localEulerAngles.y, 1);
            Click("왼쪽 회전");
            Click("왼쪽 회전");
            // Two left clicks undo the right one and go one step further, ending 45 below the
            // first yaw, so 10 gives 325.
            Assert.Equal(Mathf.Repeat(yaw - 45f, 360f), preview.localEulerAngles.y, 1);
        }

        [Fact]
        public void RoomSelectsAnOwnedFriendForTheHud()
        {
            Begin();
            Give(ChiikawaBalance.CharacterPrice(1));
            // Buying through State directly leaves only the room's selection to be tested by
            // clicks.
            State.BuyCharacter(1);
            Click("마이룸");
            Click("하치와레");
            HostDriver.Wait(0.3f, 0.1f);
            Assert.Equal(1, State.SelectedCharacter);
            // The HUD label joins the friend's name and the level with two spaces.
            Assert.Contains("하치와레  Lv." + State.Level, Texts());
            // The player model in the world switches to the selected friend too.
            Assert.Equal(1, Player.CurrentCharacter);
        }

        [Fact]
        public void WardrobeWearsAndTakesOffEachKindOnThePlayer()
        {
            Begin();
            Give(20000);
            State.BuyCostume(ItemKind.Outfit, 0);
            State.BuyCostume(ItemKind.Hat, 0);
            State.BuyRandomBox(ItemKind.Weapon, false);
            State.BuyAccessory(0);
            State.BuyCostume(ItemKind.Cape, 0);
            // One item of each of the five kinds, the weapon coming from a random box.
            Assert.Equal(5, State.Inventory.Count);
            Click("마이룸");

            // ToList iterates a copy, so changes to State.Inventory during the clicks cannot break
            // the enumeration.
            foreach (EquipmentItem item in State.Inventory.ToList())
            {
                // The wardrobe lists the newest first, so the first item bought sits in the last
                // row, below the fold: scroll down to it.
                bool lastRow = item == State.Inventory[0];
                // The first click, on the worn label, takes the item off; the second, on the wear
                // label, puts it back on.
                Wear(item, lastRow, "착용 중");
                Assert.Null(State.Equipped(item.Kind));
                Assert.False(HasGear(item), item.Name + " still on the player");
                Wear(item, lastRow, "착용");
                // Comparing by Id checks that this exact item is worn, not just one of its kind.
                Assert.Equal(item.Id, State.Equipped(item.Kind)?.Id);
                Assert.True(HasGear(item), item.Name + " not on the player");
            }
        }

        static void Wear(EquipmentItem item, bool scroll, string button)
        {
            // The pointer moves over the item's name first, so the scroll acts on the list under
            // it.
            if (scroll)
            {
                HostDriver.MoveMouse(HostDriver.ScreenTexts().First(t => t.text == item.Name).screenRect.center);
                HostDriver.Scroll(-3);
            }
            ClickBy(button, item.Name);
        }

        // The gear model of the item's kind under the player; the weapon slot always holds a
        // model, named for the item when one is worn.
        static bool HasGear(EquipmentItem item)
        {
            switch (item.Kind)
            {
                case ItemKind.Outfit: return Player.GetComponentsInChildren<ChiikawaOutfitModel>().Length > 0;
                case ItemKind.Hat: return Player.GetComponentsInChildren<ChiikawaHatModel>().Length > 0;
                case ItemKind.Weapon: return Player.GetComponentsInChildren<ChiikawaWeaponModel>().Any(model => model.name == item.Name);
                case ItemKind.Accessory: return Player.GetComponentsInChildren<ChiikawaAccessoryModel>().Length > 0;
                // The default case covers capes, the fifth kind the wardrobe test buys.
                default: return Player.GetComponentsInChildren<ChiikawaCapeModel>().Length > 0;
            }
        }
    }
}
