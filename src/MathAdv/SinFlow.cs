using System;
using UnityEngine;

namespace MathAdv
{
	/// <summary>
	/// Moves its transform around its start position along a sine wave on x and on y. A change of
	/// speed keeps the wave's phase, so the motion does not jump.
	/// </summary>
	public class SinFlow : MonoBehaviour
	{
		[Serializable]
		public class Axis
		{
			/// <summary>
			/// Degrees of the wave per second.
			/// </summary>
			public float speed;
			/// <summary>
			/// The largest offset from the start position, in local units.
			/// </summary>
			public float amplitude;
		}

		public Axis xAxis = new Axis();
		public Axis yAxis = new Axis();

		private Vector3 _origin;
		private float _xPhase;
		private float _yPhase;

		private void Awake()
		{
			_origin = transform.localPosition;
		}

		private void Update()
		{
			_xPhase = (_xPhase + xAxis.speed * Time.deltaTime) % 360f;
			_yPhase = (_yPhase + yAxis.speed * Time.deltaTime) % 360f;
			transform.localPosition = _origin + new Vector3(
				xAxis.amplitude * Mathf.Sin(_xPhase * Mathf.Deg2Rad),
				yAxis.amplitude * Mathf.Sin(_yPhase * Mathf.Deg2Rad),
				0f);
		}
	}
}
