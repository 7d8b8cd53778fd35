/*
 * Keys for shared game values covering movement speeds, suspicion rates, police timing, difficulty
 * and toggles. Values follow declaration order, so inserting a member shifts every later value.
 */
namespace Bralezo.Scripts.Gameplay.GameValues {
    public enum SharedGameValue
    {
        PlayerMovementSpeed,
        MoneyBurnRate,
        RestaurantMaxPartySize,
        CustomerVisionDistance,
        CustomerVisionCone,
        CustomerMovementSpeed,
        CustomerSuspicionIncreaseRate,
        CustomerSuspicionDecreaseRate,
        PoliceArrivalTime,
        PoliceInvestigationTime,
        RestaurantMaxTableOccupancy,
        UseFixedDifficultyPlayerCount,
        ToggleLevers,
        SprintingIsSuspicious,
        BloodSpawnMultiplier,
        DifficultyPlayerCount,
        ToggleHallwayFire,
        PoliceCooldownTime,
        SinglePlayerMode
    }
}
