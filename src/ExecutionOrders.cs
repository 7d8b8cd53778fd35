/*
 * Execution-order constants rising from -20000000 for base infrastructure to 10000000 for cleanup,
 * with order-of-magnitude gaps that leave room for values in between.
 */
namespace Bralezo.Scripts {
    public static class ExecutionOrders {
        public const int BaseInfrastructure = -20000000;

        public const int GameConfiguration = -10000000;

        public const int GameRunLoader = -100000;

        public const int PlayerSettings = -10000;

        public const int GameManager = -1000;

        public const int PostGameLoop = 100;

        public const int LateExecution = 1000;

        public const int CleanupInfrastructure = 10000000;
    }
}
