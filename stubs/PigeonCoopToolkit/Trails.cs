// Stand-in for PigeonCoopToolkit's Better Trails (TrailRenderer_Base, SmoothTrail, PCTrailRendererData, Utillities.Range): draws nothing, keeps the values set.
using System;
using UnityEngine;

namespace PigeonCoopToolkit.Utillities
{
	[Serializable]
	public class Range
	{
		public float Min;
		public float Max;
	}
}

namespace PigeonCoopToolkit.Effects.Trails
{
	[Serializable]
	public class PCTrailRendererData
	{
		public float Lifetime = 1f;
		public Gradient ColorOverLife = new Gradient();
	}

	public abstract class TrailRenderer_Base : MonoBehaviour
	{
		public PCTrailRendererData TrailData = new PCTrailRendererData();
		public bool Emit = true;
		private Vector3 m_offset;

		public void ClearSystem(bool emitState)
		{
			m_offset = Vector3.zero;
			Emit = emitState;
		}

		/// <summary>
		/// Only adds to a stored offset; no trail points move.
		/// </summary>
		public void Translate(Vector3 t)
		{
			m_offset += t;
		}
	}

	public class SmoothTrail : TrailRenderer_Base
	{
	}
}
