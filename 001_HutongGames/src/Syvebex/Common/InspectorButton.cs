/*
 * Property attribute holding an optional title, plus a nested IPressable interface declaring a
 * single Press method.
 */
using UnityEngine;

namespace Syvebex.Common
{
    public class InspectorButton : PropertyAttribute
    {
        public interface IPressable
        {
            void Press();
        }

        public readonly string title;

        public InspectorButton(string title = null)
        {
            this.title = title;
        }
    }
}
