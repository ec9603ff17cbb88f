/*
 * Shows the secret moon indicators for the world tied to a progress state. The state overload maps
 * each listed state to one of five orb ability worlds and calls the world overload. The world
 * overload turns on the matching world's root, sets each moon's locked or unlocked object set from
 * the save's found-secrets record, and turns off the roots of the other worlds. HideMoons turns
 * off every root. The per-world and per-moon layout comes from serialized arrays.
 */
using UnityEngine;

namespace Welbelor.UI
{
    public class UISecretMoonsControl : MonoBehaviour
    {
        [SerializeField] private WorldMoonsVisuals[] _visualsPerWorld;

        /// <summary>
        /// The switch has no default, so a state not listed here leaves whatever is currently shown
        /// untouched.
        /// </summary>
        public void ShowMoonsFor(LoadGameStateSystem.GameStates state)
        {
            switch (state)
            {
                // States in this group show the Transversium world.
                case LoadGameStateSystem.GameStates.intro:
                case LoadGameStateSystem.GameStates.introFinished:
                case LoadGameStateSystem.GameStates.firstDoor:
                case LoadGameStateSystem.GameStates.twoLifts:
                case LoadGameStateSystem.GameStates.twoLiftsFinished:
                case LoadGameStateSystem.GameStates.firstWarp:
                case LoadGameStateSystem.GameStates.transversiumKeyHive:
                case LoadGameStateSystem.GameStates.transversiumDysonDoorOpens:
                case LoadGameStateSystem.GameStates.pullCart:
                case LoadGameStateSystem.GameStates.transversiumBoss:
                case LoadGameStateSystem.GameStates.firstUniverseBridge:
                    ShowMoonsFor(OrbAbility.OrbAbilityTypes.Transversium);
                    return;

                // States in this group show the Bullet world.
                case LoadGameStateSystem.GameStates.trenches:
                case LoadGameStateSystem.GameStates.pipePuzzle:
                case LoadGameStateSystem.GameStates.arrivingAtFirstHUB:
                case LoadGameStateSystem.GameStates.firstKeyHive:
                case LoadGameStateSystem.GameStates.firstKeyHiveFinished:
                case LoadGameStateSystem.GameStates.arrivingAtSecondHub:
                case LoadGameStateSystem.GameStates.enterCloakOrb:
                case LoadGameStateSystem.GameStates.cloakAbilityUnlocked:
                case LoadGameStateSystem.GameStates.cloakShifter:
                case LoadGameStateSystem.GameStates.bulletWorldWarpPlatforms:
                case LoadGameStateSystem.GameStates.secondBulletWorldKeyHive:
                case LoadGameStateSystem.GameStates.arriveTeleportHub:
                case LoadGameStateSystem.GameStates.teleportAbilityUnlocked:
                case LoadGameStateSystem.GameStates.remoteEggAndLift:
                case LoadGameStateSystem.GameStates.remoteEggAndJumpPad:
                case LoadGameStateSystem.GameStates.remoteEggAndOrbGrabbers:
                case LoadGameStateSystem.GameStates.orbGrabberGrabFromEgg:
                case LoadGameStateSystem.GameStates.buildingWithLift:
                case LoadGameStateSystem.GameStates.threeOrbMegaPuzzle:
                case LoadGameStateSystem.GameStates.threeOrbMegaPuzzleSolved:
                case LoadGameStateSystem.GameStates.bulletDysonDoorOpens:
                case LoadGameStateSystem.GameStates.bulletBoss:
                    ShowMoonsFor(OrbAbility.OrbAbilityTypes.Bullet);
                    return;

                // States in this group show the Cloak world.
                case LoadGameStateSystem.GameStates.cloakKeyKillerPairAndPipe:
                case LoadGameStateSystem.GameStates.plantIsland:
                case LoadGameStateSystem.GameStates.secondIslandWithKey:
                case LoadGameStateSystem.GameStates.keyKillerPuzzle:
                case LoadGameStateSystem.GameStates.cloakDysonDoorOpens:
                case LoadGameStateSystem.GameStates.warpPuzzleWithFence:
                case LoadGameStateSystem.GameStates.warpPuzzleWithFenceSolved:
                case LoadGameStateSystem.GameStates.cloakBoss:
                case LoadGameStateSystem.GameStates.greenInGreenStarted:
                case LoadGameStateSystem.GameStates.greenInGreenKeyHive:
                case LoadGameStateSystem.GameStates.greenInGreenKeyHiveSolved:
                    ShowMoonsFor(OrbAbility.OrbAbilityTypes.Cloak);
                    return;

                // The teleport-named states in this group show the Hologram world.
                case LoadGameStateSystem.GameStates.enterTeleportOrb:
                case LoadGameStateSystem.GameStates.teleportLandingAreaFinished:
                case LoadGameStateSystem.GameStates.orbBotAndBridges:
                case LoadGameStateSystem.GameStates.orbBotAndCloak:
                case LoadGameStateSystem.GameStates.transporterAwakens:
                case LoadGameStateSystem.GameStates.teleportSuitcaseWarpPuzzles:
                case LoadGameStateSystem.GameStates.teleportWorldKeyHive:
                case LoadGameStateSystem.GameStates.teleportWorldKeyHiveFinished:
                case LoadGameStateSystem.GameStates.teleportWorldDysonDoorOpens:
                case LoadGameStateSystem.GameStates.teleportBoss:
                case LoadGameStateSystem.GameStates.teleportSplitterLiftDone:
                case LoadGameStateSystem.GameStates.teleportUniverseBridgeOpen:
                    ShowMoonsFor(OrbAbility.OrbAbilityTypes.Hologram);
                    return;

                // This group shows the Sun world, and it also holds bulletAbilityUnlocked,
                // firstBulletPuzzle and introBulletDelay.
                case LoadGameStateSystem.GameStates.sunIntroArea:
                case LoadGameStateSystem.GameStates.sunKeyHive:
                case LoadGameStateSystem.GameStates.bulletAbilityUnlocked:
                case LoadGameStateSystem.GameStates.firstBulletPuzzle:
                case LoadGameStateSystem.GameStates.sunBossAltar:
                case LoadGameStateSystem.GameStates.fourMirrors:
                case LoadGameStateSystem.GameStates.sunBossPart1:
                case LoadGameStateSystem.GameStates.sunBossPart1Complete:
                case LoadGameStateSystem.GameStates.sunBossPart2:
                case LoadGameStateSystem.GameStates.sunBossPart2Complete:
                case LoadGameStateSystem.GameStates.universeBridgeAreaSolved:
                case LoadGameStateSystem.GameStates.introBulletDelay:
                case LoadGameStateSystem.GameStates.cannonVsMirrorPuzzle:
                case LoadGameStateSystem.GameStates.cannonVsMirrorPuzzleSolved:
                case LoadGameStateSystem.GameStates.sunBossPart3:
                case LoadGameStateSystem.GameStates.sunBossPart3Complete:
                case LoadGameStateSystem.GameStates.greenInGreenCliffTowers:
                case LoadGameStateSystem.GameStates.starSeedPuzzle:
                case LoadGameStateSystem.GameStates.starSeedPuzzleSolved:
                    ShowMoonsFor(OrbAbility.OrbAbilityTypes.Sun);
                    return;
            }
        }

        /// <summary>
        /// Every entry whose World matches is shown and refreshed, so duplicate entries all appear.
        /// If no entry matches, all roots end up hidden. Moons are refreshed only for the shown
        /// world, and each call reads the save again, so a newly found secret appears on the next
        /// call.
        /// </summary>
        public void ShowMoonsFor(OrbAbility.OrbAbilityTypes world)
        {
            foreach (var visual in _visualsPerWorld)
            {
                if (visual.World == world)
                {
                    visual.Root.gameObject.SetActive(true);

                    foreach (var moon in visual.Moons)
                    {
                        // Reads the progress save through the SaveSystem singleton once for each
                        // moon.
                        bool unlocked =
                            Save.SaveSystem.Instance.GameProgressSave.savedData.WasSecretFound(moon.Secret);

                        // The two sets are complementary. An object listed in both ends in the
                        // locked state, because the locked loop runs second.
                        foreach (var unlockedGo in moon.ActivateWhenUnlocked)
                            unlockedGo.SetActive(unlocked);

                        foreach (var lockedGo in moon.ActivateWhenLocked)
                            lockedGo.SetActive(!unlocked);
                    }
                }
                else
                {
                    visual.Root.gameObject.SetActive(false);
                }
            }
        }

        /// <summary>
        /// Only the roots are turned off; moon object states stay as they are until the next
        /// ShowMoonsFor sets them again.
        /// </summary>
        public void HideMoons()
        {
            foreach (var visual in _visualsPerWorld)
            {
                visual.Root.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// One world's moon group; Root is the object that is turned on or off as a whole.
        /// </summary>
        [System.Serializable]
        private class WorldMoonsVisuals
        {
            public OrbAbility.OrbAbilityTypes World;
            public RectTransform Root;
            public SingleMoonVisuals[] Moons;
        }

        /// <summary>
        /// Links one secret to the objects shown while it is unfound and the objects shown once it
        /// is found.
        /// </summary>
        [System.Serializable]
        private class SingleMoonVisuals
        {
            public LoadGameStateSystem.GameSecrets Secret;

            public GameObject[] ActivateWhenLocked;
            public GameObject[] ActivateWhenUnlocked;
        }
    }
}
