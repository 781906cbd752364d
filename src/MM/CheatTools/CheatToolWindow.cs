/*
 * Base class for cheat-tool panels; Initialize receives the manager and does nothing unless a
 * subclass overrides it.
 */
using UnityEngine;

namespace MM.CheatTools
{
    public class CheatToolWindow : MonoBehaviour
    {
        public virtual void Initialize(CheatToolManager manager)
        {
        }
    }
}
