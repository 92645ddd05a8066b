/*
 * Turns this light whenever the active player rig transports. Its yaw becomes the camera's yaw
 * plus offset degrees. It subscribes in Start and unsubscribes in OnDestroy.
 */
using Mibeza.Utility;
using Mibeza.VR;
using UnityEngine;

namespace Mibeza
{
	public class LightPositionFollow : MonoBehaviour
	{
		public float offset = 20f;
		void Start()
		{
			PlayerRig rig = Singleton<PlayerRigManager>.Instance.ActiveRig;
			rig.OnTransport += Reposition;
		}

		void OnDestroy()
		{
			if (Singleton<PlayerRigManager>.Instance != null)
			{
				PlayerRig rig = Singleton < PlayerRigManager>.Instance.ActiveRig;
				rig.OnTransport -= Reposition;
			}
		}

		public void Reposition()
		{
			var lightOffsetEuler = Singleton<PlayerRigManager>.Instance.ActiveRig.camera.transform.rotation.eulerAngles;
			lightOffsetEuler.x = transform.rotation.eulerAngles.x;
			lightOffsetEuler.z = transform.rotation.eulerAngles.y;
			// With offset 20 and camera yaw 90, the light's yaw becomes 110.
			lightOffsetEuler.y += offset;
			transform.rotation = Quaternion.Euler(lightOffsetEuler);
		}

		void Update()
		{
		}
	}
}
