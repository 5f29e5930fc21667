/*
 * Starting from a call to Initial, pushes monsters near this object toward a point close to it.
 * Every 0.1 seconds the object scans a circle for 2D colliders on the target layer and sends each
 * MonsterCtrl toward a randomly offset target. A set of instance IDs makes sure each collider is
 * pushed only once. The hold time given to each monster counts down toward the shared heldEndTime.
 */
using UnityEngine;
using System.Collections;

public class ImpactToHere : MonoBehaviour {
	[SerializeField, ReadOnly]
	float radius = 0;
	[SerializeField, ReadOnly]
	float impactSpeed = 0;
	[SerializeField, ReadOnly]
	LayerMask	targetLayer = 0;
	[SerializeField, ReadOnly]
	float heldEndTime = 0;

	System.Collections.Generic.HashSet<int> overlapColId = new System.Collections.Generic.HashSet<int>();

	public void Initial(LayerMask _targetLayer, float _heldTime , float _radius, float _impactSpeed)
	{
		targetLayer = _targetLayer;
		radius = _radius;
		impactSpeed = _impactSpeed;
		heldEndTime = Time.time + _heldTime;

		overlapColId.Clear();
		// Each call starts another endless loop, which runs until the coroutine is stopped or the
		// object is disabled or destroyed.
		StartCoroutine(UpdateBeh());
	}

	IEnumerator UpdateBeh() {
		while (true) {
			
			Collider2D[] tars = Physics2D.OverlapCircleAll (new Vector2(transform.position.x,transform.position.y), radius, targetLayer.value);
			if (tars.Length > 0) {
				foreach (Collider2D t in tars) {
					if( ! overlapColId.Contains(t.GetInstanceID()) )
					{
						MonsterCtrl monster = t.GetComponent<MonsterCtrl> ();
						if ( monster != null) {
							// Both offsets run from 0 to 1, so the target sits up and to the
							// right; for example, a center at (2,3) gives a target in [2,3] by
							// [3,4].
							Vector3 targetPos = new Vector3(transform.position.x + Random.Range(0,1.0f),transform.position.y + Random.Range(0,1.0f));
							// The hold time left is heldEndTime minus the current time, so
							// monsters caught later get less of it.
							monster.ImpackToTarget(targetPos,impactSpeed , heldEndTime - Time.time );
							overlapColId.Add(t.GetInstanceID());
						}
					}
				}
			}
			yield return new WaitForSeconds (0.1f);
		}
	}
}
