/*
 * Declares three enums nested in the partial LoadGameStateSystem MonoBehaviour that name
 * save-progress identifiers. GameSecrets and GameStateSwitches each have a None value of -1, and
 * GameStates lists a sequence of checkpoints. Every member has an explicit integer, so adding or
 * reordering members leaves each existing name's number unchanged; only editing a number changes
 * what a stored or compared value means.
 */
using UnityEngine;

public partial class LoadGameStateSystem : MonoBehaviour
{
    /// <summary>
    /// Values run from 0 to 13 and then jump to 16 to 21. Casting 14 or 15 to this type gives an
    /// unnamed value, for which Enum.IsDefined returns false.
    /// </summary>
    public enum GameSecrets
    {
        /// <summary>
        /// None is -1 so it stays apart from the real members, which start at 0. Note that
        /// default(GameSecrets) is 0, which is Moon_Transversium1, not None.
        /// </summary>
        None = -1,
        Moon_Transversium1 = 0,
        Moon_Transversium2 = 1,
        Moon_Transversium3 = 2,
        Moon_Bullet1 = 3,
        Moon_Bullet2 = 4,
        Moon_Bullet3 = 5,
        Moon_Cloak1 = 6,
        Moon_Cloak2 = 7,
        Moon_Cloak3 = 8,
        Moon_Cloak4 = 9,
        Moon_Teleport1 = 10,
        Moon_Teleport2 = 11,
        Moon_Sun1 = 12,
        Moon_Sun2 = 13,
        Password_Transversium = 16,
        Password_Bullet = 17,
        Password_Bullet2 = 18,
        Password_Cloak = 19,
        Password_Teleport = 20,
        Password_Sun = 21,
    }

    /// <summary>
    /// default(GameStateSwitches) is 0, which is OrbMegaPuzzle_TraSolved and not None, so an
    /// unassigned field of this type names a real switch.
    /// </summary>
    public enum GameStateSwitches
    {
        None = -1,
        OrbMegaPuzzle_TraSolved = 0,
        OrbMegaPuzzle_ClkSolved = 1,
        OrbMegaPuzzle_TelSolved = 2,
        SecondIslandReached = 3,
        OrbBotBridgeLeftBehind = 4
    }


    /// <summary>
    /// Values ascend in declaration order and leave gaps (for example 10 then 20), so a new state
    /// can go between two neighbours without renumbering, and numeric order always matches listed
    /// order.
    /// </summary>
    public enum GameStates
    {
        /// <summary>Used for testing</summary>
        test = 0,
        /// <summary>
        /// The secret-ending loader reloads the game at this state through LoadUtils.ReloadGame.
        /// </summary>
        intro = 10,
        introFinished = 20,
        firstDoor = 25,
        twoLifts = 27,
        twoLiftsFinished = 30,
        firstWarp = 40,
        trenches = 42,
        pipePuzzle = 45,
        arrivingAtFirstHUB = 50,
        firstKeyHive = 52,
        firstKeyHiveFinished = 53,
        transversiumDysonDoorOpens = 55,
        pullCart = 57,
        transversiumBoss = 60,
        transversiumAbilityUnlock = 70,
        transversiumPuzzle = 71,
        arrivingAtSecondHub = 80,

        enterCloakOrb = 90,
        transversiumKeyHive =  91,
        secondIslandWithKey = 92,
        keyKillerPuzzle = 93,
        cloakDysonDoorOpens = 94,
        warpPuzzleWithFence = 96,
        warpPuzzleWithFenceSolved = 97,
        cloakBoss = 100,
        cloakAbilityUnlocked = 110,
        cloakIntro = 112,
        cloakMover = 113,
        cloakShifter = 120,
        bulletWorldWarpPlatforms = 130,
        secondBulletWorldKeyHive = 131,
        arriveTeleportHub = 133,
        cloakKeyKillerPairAndPipe = 136, //KeyKillerPairAndPipe
        plantIsland = 138,
        enterTeleportOrb = 140,
        teleportLandingAreaFinished = 142,
        orbBotAndBridges = 144,
        orbBotAndCloak = 146,
        transporterAwakens = 148,
        teleportSuitcaseWarpPuzzles = 150,
        teleportWorldKeyHive = 152,
        teleportWorldKeyHiveFinished = 153,
        teleportWorldDysonDoorOpens = 154,
        teleportBoss = 160,
        teleportAbilityUnlocked = 170,
        remoteEggAndLift = 172,
        remoteEggAndJumpPad = 173,
        remoteEggAndOrbGrabbers = 174,
        orbGrabberGrabFromEgg = 175,
        buildingWithLift = 176,


        threeOrbMegaPuzzle = 180,
        threeOrbMegaPuzzleSolved = 190,
        sunIntroArea = 195,
        sunKeyHive = 197,
        bulletDysonDoorOpens = 199,
        bulletBoss = 200,
        bulletAbilityUnlocked = 210,
        firstBulletPuzzle = 211,
        sunBossAltar = 215,
        fourMirrors = 216,
        sunBossPart1 = 220,
        sunBossPart1Complete = 223,
        sunBossPart2 = 230,
        sunBossPart2Complete = 233,
        firstUniverseBridge = 235,
        universeBridgeAreaSolved = 237,
        introBulletDelay = 238,
        cannonVsMirrorPuzzle = 250,
        cannonVsMirrorPuzzleSolved = 255,
        sunBossPart3 = 260,
        sunBossPart3Complete = 263,

        teleportSplitterLiftDone = 278,
        teleportUniverseBridgeOpen = 280,
        greenInGreenStarted = 281,
        greenInGreenKeyHive = 284,
        greenInGreenKeyHiveSolved = 285,
        greenInGreenCliffTowers = 287,
        starSeedPuzzle = 290,
        starSeedPuzzleSolved = 300

        
    }
}
