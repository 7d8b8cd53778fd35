// Stand-in for the Input System's InputBinding (working): one binding of an action map, as an asset file
// describes it, plus its runtime override path. Asset fields: "m_Name" (a composite part: "up", "negative"...),
// "m_Id" (optional; made from the map and position when missing), "m_Path" ("<Keyboard>/space", or a composite's
// "2DVector" / "1DAxis", parameters in brackets: "2DVector(mode=2)"), "m_Groups" ("Keyboard&Mouse;Gamepad"),
// "m_Action" (the action's name), "m_Flags" ("Composite" for a composite's header, "PartOfComposite" for its
// parts, which follow the header).
using System;

namespace UnityEngine.InputSystem
{
    [Serializable]
    public struct InputBinding
    {
        [Flags]
        internal enum BindingFlags
        {
            None = 0,
            Composite = 1 << 2,
            PartOfComposite = 1 << 3,
        }

        public enum DisplayStringOptions
        {
            DontIncludeInteractions = 1 << 2,
        }

        [SerializeField] private string m_Name;
        [SerializeField] private string m_Id;
        [SerializeField] private string m_Path;
        [SerializeField] private string m_Groups;
        [SerializeField] private string m_Action;
        [SerializeField] private BindingFlags m_Flags;
        [NonSerialized] private string m_OverridePath;

        internal InputBinding(string path, string action, string name = null, BindingFlags flags = BindingFlags.None, string groups = null)
        {
            m_Name = name;
            m_Id = null;
            m_Path = path;
            m_Groups = groups;
            m_Action = action;
            m_Flags = flags;
            m_OverridePath = null;
        }

        public string effectivePath => m_OverridePath ?? m_Path;

        public bool hasOverrides => m_OverridePath != null;

        public bool isPartOfComposite => (m_Flags & BindingFlags.PartOfComposite) != 0;

        internal bool isComposite => (m_Flags & BindingFlags.Composite) != 0;

        internal string name => m_Name;

        internal string path => m_Path;

        internal string groups => m_Groups;

        internal string action
        {
            get => m_Action;
            set => m_Action = value;
        }

        internal string id
        {
            get => m_Id;
            set => m_Id = value;
        }

        internal string overridePath
        {
            get => m_OverridePath;
            set => m_OverridePath = value;
        }

        public override string ToString() => $"{m_Action}:{effectivePath}";
    }
}
