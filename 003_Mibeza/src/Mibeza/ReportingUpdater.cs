/*
 * Drives the reporting handler's Update once per frame, skipping it when no handler is set.
 */
using UnityEngine;

namespace Mibeza
{
    public class ReportingUpdater : MonoBehaviour
    {
        void Update()
        {
            ReportingManager.Handler?.Update();
        }
    }
}
