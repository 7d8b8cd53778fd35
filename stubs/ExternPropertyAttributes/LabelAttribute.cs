// Stand-in for ExternPropertyAttributes' Label attribute (plain: it only marks a field).
using UnityEngine;

namespace ExternPropertyAttributes
{
    public class LabelAttribute : PropertyAttribute
    {
        public LabelAttribute(string label)
        {
        }
    }
}
