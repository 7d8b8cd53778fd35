// Stand-in for what Fusion's weaver makes of an [Rpc] method (working: on the first start of a runner, every [Rpc]
// method of the loaded assemblies gets a prologue, through Harmony, that runs the call where this peer is among its
// targets and hands the method its RpcInfo: Source is the player whose runner made the call. All peers share the
// state authority's view here, so an RPC that targets only Proxies runs nowhere).
using System;
using System.Linq;
using System.Reflection;
using HarmonyLib;

namespace Fusion
{
    public struct RpcInfo
    {
        public PlayerRef Source { get; internal set; }
    }

    internal static class RpcDispatch
    {
        private static bool s_patched;

        internal static void PatchOnce()
        {
            if (s_patched)
            {
                return;
            }

            s_patched = true;
            var harmony = new Harmony("Fusion.RpcDispatch");
            var prologue = new HarmonyMethod(typeof(RpcDispatch).GetMethod(nameof(Prologue), BindingFlags.NonPublic | BindingFlags.Static));
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic))
            {
                Type[] types;
                try
                {
                    types = assembly.GetTypes();
                }
                catch (ReflectionTypeLoadException e)
                {
                    types = e.Types.Where(t => t != null).ToArray();
                }

                foreach (Type type in types.Where(t => typeof(SimulationBehaviour).IsAssignableFrom(t) && !t.IsGenericTypeDefinition))
                {
                    foreach (MethodInfo method in type.GetMethods(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public |
                                                                  BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (method.GetCustomAttribute<RpcAttribute>() != null && !method.IsAbstract && !method.ContainsGenericParameters)
                        {
                            harmony.Patch(method, prefix: prologue);
                        }
                    }
                }
            }
        }

        private static bool Prologue(object __instance, object[] __args, MethodBase __originalMethod)
        {
            var behaviour = __instance as SimulationBehaviour;
            NetworkRunner runner = behaviour != null ? behaviour.Runner : __args.OfType<NetworkRunner>().FirstOrDefault();
            RpcTargets targets = __originalMethod.GetCustomAttribute<RpcAttribute>().Targets;
            bool isTarget = (targets & RpcTargets.StateAuthority) != 0 ||
                            (targets & RpcTargets.InputAuthority) != 0 && behaviour != null && behaviour.Object != null && behaviour.Object.HasInputAuthority;
            if (!isTarget)
            {
                return false;
            }

            ParameterInfo[] parameters = __originalMethod.GetParameters();
            for (int i = 0; i < parameters.Length; i++)
            {
                if (parameters[i].ParameterType == typeof(RpcInfo) && ((RpcInfo)__args[i]).Source == PlayerRef.None)
                {
                    __args[i] = new RpcInfo { Source = (NetworkRunner.Acting ?? runner)?.LocalPlayer ?? PlayerRef.None };
                }
            }

            return true;
        }
    }
}
