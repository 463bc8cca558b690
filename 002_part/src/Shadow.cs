/*
 * Keeps a translucent sprite lying flat under a target, following only its X and Z. Tick must be
 * called from outside, since the class has no Update.
 */
using UnityEngine;

public class Shadow : MonoBehaviour {

	public Transform m_targetTransform;

	public Shadow s_prefab;

	public Vector3 m_shift;

	public Vector3 m_scale;

	public void Init() {
		this.GetComponent<SpriteRenderer>().color = new Color(1, 1, 1, 0.35f);
		this.transform.Rotate(90, 0, 0);
	}

	public void Tick() {

		if (m_targetTransform != null) {

			// The height is pinned at 0.01 whatever the target's height, then the stored shift is
			// added.
			Vector3 v = new Vector3(m_targetTransform.position.x, 0.01f, m_targetTransform.position.z) + m_shift;

			this.transform.position = v;
		}
	}

	public static Shadow AddShadow(Shadow prefab, Transform p_transform, Vector3 p_shift, Vector3 p_scale) {

		Shadow shadowObject = Instantiate(prefab, p_transform.position, Quaternion.identity);

		shadowObject.m_targetTransform = p_transform;

		shadowObject.m_shift = p_shift;

		// A zero scale keeps the prefab's own scale.
		if (p_scale != Vector3.zero) {
			shadowObject.transform.localScale = p_scale;
		}

		shadowObject.Init();

		return shadowObject;		

	}
}
