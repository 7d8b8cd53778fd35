// Stand-in for UCC's camera controller and view types (plain: the controller holds its view types and the
// active one; a view type holds its settings; the camera is not moved).
using System;
using Opsive.Shared.StateSystem;
using Opsive.UltimateCharacterController.Camera.ViewTypes;
using UnityEngine;

namespace Opsive.UltimateCharacterController.Camera
{
    public class CameraController : StateBehavior
    {
        [SerializeReference] protected ViewType[] m_ViewTypes = new ViewType[0];

        internal ViewType ActiveViewType { get; private set; }

        public T GetViewType<T>() where T : ViewType
        {
            foreach (ViewType viewType in m_ViewTypes)
            {
                if (viewType is T found)
                {
                    return found;
                }
            }

            return null;
        }

        public void SetViewType(Type type, bool immediateTransition)
        {
            foreach (ViewType viewType in m_ViewTypes)
            {
                if (viewType != null && viewType.GetType() == type)
                {
                    // The immediateTransition argument is ignored and the switch always happens at
                    // once; a type that is not in m_ViewTypes leaves the active view type as it
                    // was.
                    ActiveViewType = viewType;
                    return;
                }
            }
        }
    }
}

namespace Opsive.UltimateCharacterController.Camera.ViewTypes
{
    [Serializable]
    public abstract class ViewType : StateObject
    {
    }
}

namespace Opsive.UltimateCharacterController.FirstPersonController.Camera.ViewTypes
{
    [Serializable]
    public abstract class FirstPerson : ViewType
    {
        [SerializeField] protected int m_SmoothHeadOffsetSteps = 2;

        public int SmoothHeadOffsetSteps
        {
            get => m_SmoothHeadOffsetSteps;
            set => m_SmoothHeadOffsetSteps = value;
        }
    }

    [Serializable]
    public class Combat : FirstPerson
    {
    }
}
