/*
 * A soft mask hands out replacement materials and takes them back, and a replacer swaps one
 * material for another.
 */
using UnityEngine;

namespace SoftMasking
{
	//----------------------------------
	public interface ISoftMask {
		bool						isAlive					{get;}
		bool						isMaskingEnabled		{get;}
		Material					GetReplacement			(Material original);
		void						ReleaseReplacement		(Material replacement);
		void						UpdateTransformChildren	(Transform transform);
	}


	//----------------------------------
	public interface IMaterialReplacer {
		/// <summary>
		/// Each replacer reports its own order value.
		/// </summary>
		int		order	{get;}
		Material	Replace	(Material material);
	}
}
