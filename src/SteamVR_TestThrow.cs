using UnityEngine;

[RequireComponent(typeof(SteamVR_TrackedObject))]
public class SteamVR_TestThrow : MonoBehaviour
{
	public GameObject prefab;
	public Rigidbody attachPoint;

	SteamVR_TrackedObject trackedObj;
	FixedJoint joint;

	void Awake()
	{
		trackedObj = GetComponent<SteamVR_TrackedObject>();
	}

	void FixedUpdate() {

		SteamVR_Controller.Device device = SteamVR_Controller.Input((int)trackedObj.index);

		// The joint doubles as state, so only one object is held at a time.
		if (joint == null && device.GetTouchDown(SteamVR_Controller.ButtonMask.Touchpad))
		{
			GameObject go = Instantiate(prefab);
			go.transform.position = attachPoint.transform.position;

			joint = go.AddComponent<FixedJoint>();
			joint.connectedBody = attachPoint;
		} else if (joint != null && device.GetTouchUp(SteamVR_Controller.ButtonMask.Touchpad))
		{
			GameObject go = joint.gameObject;
			Rigidbody rigidbody = go.GetComponent<Rigidbody> ();
			// Immediate removal frees the body before its velocities are set.
			Object.DestroyImmediate(joint);
			
			joint = null;
			Object.Destroy(go, 15.0f);

			// We should probably apply the offset between trackedObj.transform.position
			// and device.transform.pos to insert into the physics sim at the correct
			// location, however, we would then want to predict ahead the visual representation
			// by the same amount we are predicting our render poses.
		
			var origin = trackedObj.origin ? trackedObj.origin : trackedObj.transform.parent;
			// Device velocities are in tracking space, and the origin converts them to world
			// space.
			if (origin != null)
			{
				rigidbody.velocity = origin.TransformVector(device.velocity);
				rigidbody.angularVelocity = origin.TransformVector(device.angularVelocity);
			}
			else
			{
				rigidbody.velocity = device.velocity;
				rigidbody.angularVelocity = device.angularVelocity;
			}

			// Raises the spin cap to the release rate so the throw keeps the hand's spin.
			rigidbody.maxAngularVelocity = rigidbody.angularVelocity.magnitude;
		}
	}
}
