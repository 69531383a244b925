using UnityEngine;

namespace tk2dRuntime {
	/// <summary>
	/// Internal interface for SpriteCollections which manage the ForceBuild lifecycle.
	/// </summary>
	public interface ISpriteCollectionForceBuild
	{
		/// <summary>
		/// Reports whether the implementer references the given sprite collection.
		/// </summary>
		bool UsesSpriteCollection(tk2dSpriteCollectionData spriteCollection);
		void ForceBuild();
	}
}
